using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;

namespace ReExporting
{
    public partial class ReportClass
    {
        // Generates OpenXML code for plot caption
        private static void AddFigureCaption(Body body, string caption, 
                                             ref int nfigs)
        {
            Paragraph paragraph280 = new Paragraph()
                {
                    RsidParagraphAddition = "00F73661", RsidParagraphProperties
                        = "00F73661", RsidRunAdditionDefault = "00F73661",
                    ParagraphId = "5F616ABC",
                    TextId = "46E0D3C1"
                };

            ParagraphProperties paragraphProperties57 = 
                new ParagraphProperties();
            ParagraphStyleId paragraphStyleId57 = new ParagraphStyleId()
                { Val = "Caption" };
            Justification justification19 = 
                new Justification() { Val = JustificationValues.Center };

            paragraphProperties57.Append(paragraphStyleId57);
            paragraphProperties57.Append(justification19);

            Run run313 = new Run();
            // Preserve keeps the trailing space of "Figure ", which would otherwise be dropped in
            // XML.
            Text text345 = new Text() { Space = SpaceProcessingModeValues.
                Preserve };
            text345.Text = "Figure ";

            run313.Append(text345);

            Run run314 = new Run();
            FieldChar fieldChar30 = new FieldChar() { FieldCharType = 
                FieldCharValues.Begin };

            run314.Append(fieldChar30);

            Run run315 = new Run();
            FieldCode fieldCode30 = new FieldCode() { Space = 
                SpaceProcessingModeValues.Preserve };
            fieldCode30.Text = " SEQ Figure \\* ARABIC ";

            run315.Append(fieldCode30);

            Run run316 = new Run();
            FieldChar fieldChar31 = new FieldChar() { FieldCharType = 
                FieldCharValues.Separate };

            run316.Append(fieldChar31);

            Run run317 = new Run();

            RunProperties runProperties335 = new RunProperties();
            NoProof noProof99 = new NoProof();

            runProperties335.Append(noProof99);
            Text text346 = new Text();
            // Incremented before use, so the first caption shows 1. The value is only the cached
            // result of the SEQ field; Word replaces it when fields are updated.
            nfigs = nfigs + 1;
            text346.Text = nfigs.ToString();

            run317.Append(runProperties335);
            run317.Append(text346);

            Run run318 = new Run();
            FieldChar fieldChar32 = new FieldChar() { FieldCharType = 
                FieldCharValues.End };

            run318.Append(fieldChar32);

            Run run319 = new Run();
            Text text347 = new Text() { Space = SpaceProcessingModeValues.
                Preserve };
            text347.Text = " - " + caption;

            run319.Append(text347);

            // Run order is Begin, code, Separate, result, End. Reordering the runs breaks the
            // field.
            paragraph280.Append(paragraphProperties57);
            paragraph280.Append(run313);
            paragraph280.Append(run314);
            paragraph280.Append(run315);
            paragraph280.Append(run316);
            paragraph280.Append(run317);
            paragraph280.Append(run318);
            paragraph280.Append(run319);

            // A separate paragraph holding only a page break, so each captioned chart ends its
            // page.
            Paragraph paragraph281 = new Paragraph()
            {
                RsidParagraphAddition = "00F73661",
                RsidRunAdditionDefault = "00F73661",
                ParagraphId = "3748873D",
                TextId = "77777777"
            };

            Run run320 = new Run();
            Break break28 = new Break() { Type = BreakValues.Page };

            run320.Append(break28);
            paragraph281.Append(run320);

            body.Append(paragraph280);
            body.Append(paragraph281);
        }

        // Generates OpenXML code for a table caption, "Table N - caption", where N is a SEQ Table
        // field. Unlike a figure caption it adds no page break, as the table follows it.
        private static void AddTableCaption(Body body, string caption,
                                            ref int itable)
        {
            // Incremented before use, so the first caption shows 1. The value is only the cached
            // result of the SEQ field; Word replaces it when fields are updated.
            itable = itable + 1;

            Paragraph paragraph = new Paragraph(
                new ParagraphProperties(
                    new ParagraphStyleId() { Val = "Caption" },
                    new Justification() { Val = JustificationValues.Center }),
                new Run(new Text("Table ") { Space = SpaceProcessingModeValues.Preserve }),
                new Run(new FieldChar() { FieldCharType = FieldCharValues.Begin }),
                new Run(new FieldCode(" SEQ Table \\* ARABIC ") { Space = SpaceProcessingModeValues.Preserve }),
                new Run(new FieldChar() { FieldCharType = FieldCharValues.Separate }),
                new Run(new RunProperties(new NoProof()), new Text(itable.ToString())),
                new Run(new FieldChar() { FieldCharType = FieldCharValues.End }),
                new Run(new Text(" - " + caption) { Space = SpaceProcessingModeValues.Preserve }));

            body.Append(paragraph);
        }

        // Creates plot frames 
        private static void AddPlotFrames(StreamReader sr, Body body, 
                                          ref int nplots, ref int imarks, 
                                          ref int nfigs)
        {
            // Expected file layout here: plot count on one line, then the imarks value on the
            // next. A missing line gives null and makes int.Parse throw.
            string line;
            line = sr.ReadLine();
            nplots = int.Parse(line);
            line = sr.ReadLine();
            imarks = int.Parse(line);
            GenerateFrameCharts(sr, body, nplots, ref nfigs);
        }

        private static void GenerateFrameCharts(StreamReader sr, Body body, 
                                                int nplots, ref int nfigs)
        {
            for (int iplot = 0; iplot < nplots; iplot++)
            {
                // Must stay one above the offset used in AddPlot, so that frame iplot points at
                // the chart part AddPlot registers for iplot + 1.
                int i = iplot + 11;
                string scode = "rId" + i.ToString();
                // One caption line per plot is read right after the two header lines.
                string pltcaption = sr.ReadLine();
                GenerateChartFrame(body, scode, 1);
                string caption = pltcaption;
                AddFigureCaption(body, caption, ref nfigs);
                
            }
        }

        // Adds num. of plots, generates OpenXML code for plot frames
        private static void AddPlots(StreamReader sr, Body body, 
                                     ref int nplots, ref int imarks)
        {
            string line;
            line = sr.ReadLine();
            nplots = int.Parse(line);
            line = sr.ReadLine();
            imarks = int.Parse(line);
            GenerateFrames(body, nplots);
        }

        private static void GenerateFrames(Body body, int nplots)
        {
            for (int iplot = 0; iplot < nplots; iplot++)
            {
                // Same id rule as GenerateFrameCharts. Frames made here get no caption or page
                // break.
                int i = iplot + 11;
                string scode = "rId" + i.ToString();
                GenerateChartFrame(body, scode, 1);
            }
        }

        private static void GenerateChartFrame(Body body1, string scode, 
                                               int number)
        {
            Paragraph paragraph276 = new Paragraph()
            {
                RsidParagraphAddition = "006D0CAF",
                RsidRunAdditionDefault = "00ED3AAB",
                ParagraphId = "143738C1",
                TextId = "48831E94"
            };
            Run run308 = new Run();
            RunProperties runProperties326 = new RunProperties();
            NoProof noProof97 = new NoProof();

            runProperties326.Append(noProof97);

            Drawing drawing7 = new Drawing();

            DW.Inline inline7 = new DW.Inline()
            {
                DistanceFromTop = (UInt32Value)0U,
                DistanceFromBottom = (UInt32Value)0U,
                DistanceFromLeft = (UInt32Value)0U,
                DistanceFromRight = (UInt32Value)0U,
                AnchorId = "6938F71E",
                EditId = "011E23EB"
            };
            // Sizes are in EMU (914400 per inch): 5943600 is 6.5 in wide, and 4312920 is about
            // 4.72 in high.
            DW.Extent extent7 = new DW.Extent()
            {
                Cx = 5943600L,
                Cy = 4312920L
            };
            DW.EffectExtent effectExtent7 = new DW.EffectExtent()
            {
                LeftEdge = 0L,
                TopEdge = 0L,
                RightEdge = 0L,
                BottomEdge = 11430L
            };
            string fremame = "Chart " + number.ToString();
            DW.DocProperties docProperties7 = new DW.DocProperties()
            {
                Id = (UInt32Value)475386328U,
                Name = fremame
            };

            A.NonVisualDrawingPropertiesExtensionList
                nonVisualDrawingPropertiesExtensionList7 =
                new A.NonVisualDrawingPropertiesExtensionList();
            nonVisualDrawingPropertiesExtensionList7.AddNamespaceDeclaration(
                "a", "http://schemas.openxmlformats.org/drawingml/2006/main");

            A.NonVisualDrawingPropertiesExtension
                nonVisualDrawingPropertiesExtension7 =
                new A.NonVisualDrawingPropertiesExtension()
            {
                Uri = "{FF2B5EF4-FFF2-40B4-BE49-F238E27FC236}"
            };

            OpenXmlUnknownElement openXmlUnknownElement7 =
                OpenXmlUnknownElement.CreateOpenXmlUnknownElement(
                    "<a16:creationId xmlns:a16=\"http://schemas.microsoft.com/"
                    + "office/drawing/2014/main\" "
                    + "id=\"{EF9DEBE0-E111-054E-2D58-959E43F5464C}\" />");

            nonVisualDrawingPropertiesExtension7.Append(
                openXmlUnknownElement7);
            nonVisualDrawingPropertiesExtensionList7.Append(
                nonVisualDrawingPropertiesExtension7);
            docProperties7.Append(nonVisualDrawingPropertiesExtensionList7);

            DW.NonVisualGraphicFrameDrawingProperties
                nonVisualGraphicFrameDrawingProperties7 =
                new DW.NonVisualGraphicFrameDrawingProperties();

            global::DocumentFormat.OpenXml.Drawing.Graphic graphic7 = 
                new global::DocumentFormat.OpenXml.Drawing.Graphic();
            graphic7.AddNamespaceDeclaration("a", 
                "http://schemas.openxmlformats.org/drawingml/2006/main");

            A.GraphicData graphicData7 = new A.GraphicData()
            {
                Uri =
                    "http://schemas.openxmlformats.org/drawingml/2006/chart"
            };

            // Must name a relationship on the main document part that leads to a ChartPart.
            // Otherwise the frame has no chart to show.
            ChartReference chartReference7 = new ChartReference()
            {
                Id = scode
            };
            // Prefixes are declared on the element itself, so it serializes as c:chart with an
            // r:id attribute.
            chartReference7.AddNamespaceDeclaration("c",
                "http://schemas.openxmlformats.org/drawingml/2006/chart");
            chartReference7.AddNamespaceDeclaration("r",
                "http://schemas.openxmlformats.org/officeDocument/2006/"
                    + "relationships");

            graphicData7.Append(chartReference7);
            graphic7.Append(graphicData7);
            inline7.Append(extent7);
            inline7.Append(effectExtent7);
            inline7.Append(docProperties7);
            inline7.Append(nonVisualGraphicFrameDrawingProperties7);
            inline7.Append(graphic7);
            drawing7.Append(inline7);

            run308.Append(runProperties326);
            run308.Append(drawing7);

            paragraph276.Append(run308);
            body1.Append(paragraph276);
        }

        // Assumes all plot data is 2-dimenssional.
        // Reads one plot and adds a chart for it
        private static void AddPlot(StreamReader sr, 
            MainDocumentPart mainDocumentPart1, int iplot, int imarks, 
            ref int nfigs)
        {
            // Plot layout: title, X caption, Y caption, reversed flag, column count, row capacity.
            // Then, for each column, come its name, its row count and that many pairs of value
            // lines.
            string line;
            line = sr.ReadLine();
            string toptitle = line;
            line = sr.ReadLine();
            string captionX = line;
            line = sr.ReadLine();
            string captionY = line;
            line = sr.ReadLine();
            int reversed = int.Parse(line);
            line = sr.ReadLine();
            int ncols = int.Parse(line);
            line = sr.ReadLine();
            int nrows = int.Parse(line);
            string[] sname = new string[ncols];
            int[] nrow = new int[ncols];
            // Sized by the header's row capacity. A column whose own row count exceeds nrows
            // throws IndexOutOfRangeException. Cells past a shorter column's count stay null.
            string[ , ] svalues = new string[ncols, nrows];
            string[ , ] tvalues = new string[ncols, nrows];
            double[, ] dvalues = new double[ncols, nrows];
            double[, ] ddvalues = new double[ncols, nrows];
            for (int i = 0; i < ncols; i++)
            {
                line = sr.ReadLine();
                sname[i] = line;
                line = sr.ReadLine();
                nrow[i] = int.Parse(line);
                int nr = nrow[i];
                for (int j = 0; j < nr; j++)
                {
                    line = sr.ReadLine();
                    svalues[i, j] = line;
                    // Parsing here makes a non-numeric or missing value line throw before any
                    // chart part is added. Both parses use the current culture's decimal
                    // separator, e.g. "1.5" fails where the separator is a comma.
                    dvalues[i, j] = double.Parse(line);
                    line = sr.ReadLine();
                    tvalues[i, j] = line;
                    ddvalues[i, j] = double.Parse(line);
                }
            }

              // Chart parts are registered as "rId" + (iplot + 10), but frames reference "rId" +
              // (frame index + 11). The frame at index 0 (rId11) therefore finds the chart added
              // with iplot = 1. Both offsets must change together.
              int k = iplot + 10;
             string scode = "rId" + k.ToString();

             GenerateChart(mainDocumentPart1, scode, iplot, imarks, toptitle, 
                           captionX, captionY, reversed, ncols, nrows, sname, 
                           nrow, svalues, tvalues);
        }

        // Generates (2-D) chart from a given handler
        private static void GenerateChart(MainDocumentPart mainDocumentPart1, 
            string sId, int index, int imarks, string pltcaption, string captionX, 
            string captionY, int reversed, int ncols, int nrows,
            string[] sname, int[] nrow, 
            string[ , ] svalues, string[ , ] tvalues)
        {

            // The id becomes the relationship id on the main document part, so it must be unique
            // there. A chart frame's ChartReference resolves the chart only through this id.
            ChartPart chartPart1 = mainDocumentPart1.AddNewPart<
                ChartPart>(sId);

            GenerateChartPart1Content(chartPart1, index, imarks, reversed, 
                pltcaption, captionX, captionY, ncols, nrows, 
                sname, nrow, 
                svalues, tvalues);

            // This relationship id belongs to the chart part, not to the main part, so it cannot
            // clash with the rId10+ ids above.
            chartPart1.AddExternalRelationship("http://schemas.openxmlformats.org/officeDocument/2006/relationships/oleObject", new System.Uri("Book2",
                System.UriKind.Relative), "rId1");
        }
    }
 }
