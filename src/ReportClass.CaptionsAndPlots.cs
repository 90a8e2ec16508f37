/*
 * Adds chart frames and their captions to a Word body, and chart parts to the main document part,
 * reading counts, captions and plot data one line at a time from a StreamReader. AddPlotFrames and
 * AddPlots read a plot count and a marker setting, then emit one inline chart frame per plot;
 * AddPlotFrames also follows each frame with a numbered figure caption and a page break. A frame
 * refers to its chart by relationship id "rId" + (iplot + 11), while AddPlot names its chart part
 * "rId" + (iplot + 10), so a frame and a chart part share an id when AddPlot's index is one more
 * than the frame's loop index. The figure and table counters are passed by ref, so numbering
 * carries across calls. Each method consumes a fixed sequence of lines, so the reader must already
 * sit at the right line.
 */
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
            // The revision, paragraph and text ids are fixed literals, so every figure caption
            // paragraph carries the same ones.
            Paragraph captionParagraph = new Paragraph()
                {
                    RsidParagraphAddition = "00F73661", RsidParagraphProperties
                        = "00F73661", RsidRunAdditionDefault = "00F73661",
                    ParagraphId = "5F616ABC",
                    TextId = "46E0D3C1"
                };

            ParagraphProperties paragraphProperties = 
                new ParagraphProperties();
            ParagraphStyleId paragraphStyleId = new ParagraphStyleId()
                { Val = "Caption" };
            Justification justification = 
                new Justification() { Val = JustificationValues.Center };

            paragraphProperties.Append(paragraphStyleId);
            paragraphProperties.Append(justification);

            Run labelRun = new Run();
            // Preserve keeps the trailing space of "Figure " so it is not trimmed away before the
            // number.
            Text labelText = new Text() { Space = SpaceProcessingModeValues.
                Preserve };
            labelText.Text = "Figure ";

            labelRun.Append(labelText);

            // The begin, code, separate, result and end runs together form one complex field,
            // whose result Word can recompute when fields are updated.
            Run beginRun = new Run();
            FieldChar beginFieldChar = new FieldChar() { FieldCharType = 
                FieldCharValues.Begin };

            beginRun.Append(beginFieldChar);

            Run codeRun = new Run();
            FieldCode fieldCode = new FieldCode() { Space = 
                SpaceProcessingModeValues.Preserve };
            // SEQ Figure counts figure captions in arabic numerals; the doubled backslash yields a
            // single backslash in the field code.
            fieldCode.Text = " SEQ Figure \\* ARABIC ";

            codeRun.Append(fieldCode);

            Run separateRun = new Run();
            FieldChar separateFieldChar = new FieldChar() { FieldCharType = 
                FieldCharValues.Separate };

            separateRun.Append(separateFieldChar);

            Run numberRun = new Run();

            RunProperties numberRunProperties = new RunProperties();
            NoProof numberNoProof = new NoProof();

            numberRunProperties.Append(numberNoProof);
            Text numberText = new Text();
            // The counter is raised before it is written, so a caller starting at 0 gets "Figure
            // 1"; with nfigs at 3 the caption shows 4 and the caller sees 4 afterwards.
            nfigs = nfigs + 1;
            // This text is the field's cached result, which is shown until Word updates the field.
            numberText.Text = nfigs.ToString();

            numberRun.Append(numberRunProperties);
            numberRun.Append(numberText);

            Run endRun = new Run();
            FieldChar endFieldChar = new FieldChar() { FieldCharType = 
                FieldCharValues.End };

            endRun.Append(endFieldChar);

            Run captionRun = new Run();
            Text captionText = new Text() { Space = SpaceProcessingModeValues.
                Preserve };
            // If caption is null, the concatenation treats it as empty and the text ends with " -
            // ".
            captionText.Text = " - " + caption;

            captionRun.Append(captionText);

            // Properties must come first and the field runs must stay in begin, code, separate,
            // result, end order for Word to read them as one field.
            captionParagraph.Append(paragraphProperties);
            captionParagraph.Append(labelRun);
            captionParagraph.Append(beginRun);
            captionParagraph.Append(codeRun);
            captionParagraph.Append(separateRun);
            captionParagraph.Append(numberRun);
            captionParagraph.Append(endRun);
            captionParagraph.Append(captionRun);

            // A separate paragraph holding a page break follows each caption, so whatever is
            // appended next starts on a new page.
            Paragraph breakParagraph = new Paragraph()
            {
                RsidParagraphAddition = "00F73661",
                RsidRunAdditionDefault = "00F73661",
                ParagraphId = "3748873D",
                TextId = "77777777"
            };

            Run breakRun = new Run();
            Break pageBreak = new Break() { Type = BreakValues.Page };

            breakRun.Append(pageBreak);
            breakParagraph.Append(breakRun);

            body.Append(captionParagraph);
            body.Append(breakParagraph);
        }

        // Generates OpenXML code for a table caption, "Table N - caption", where N is a SEQ Table
        // field. Unlike a figure caption it adds no page break, as the table follows it.
        private static void AddTableCaption(Body body, string caption,
                                            ref int itable)
        {
            // As with figures, the counter rises first, so the first table caption reads "Table 1"
            // when itable starts at 0.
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
            string line;
            // Two integer lines come first: the plot count, then the marker setting; int.Parse
            // throws on text that is not an integer, or on null when the stream has ended.
            line = sr.ReadLine();
            nplots = int.Parse(line);
            line = sr.ReadLine();
            // imarks is only handed back to the caller; the frames built here do not use it.
            imarks = int.Parse(line);
            GenerateFrameCharts(sr, body, nplots, ref nfigs);
        }

        private static void GenerateFrameCharts(StreamReader sr, Body body, 
                                                int nplots, ref int nfigs)
        {
            // A count of zero or less adds nothing and reads no caption lines.
            for (int iplot = 0; iplot < nplots; iplot++)
            {
                // For iplot 0 this gives "rId11", for iplot 1 "rId12".
                string scode = "rId" + (iplot + 11);
                // One caption line per plot follows the two count lines.
                string pltcaption = sr.ReadLine();
                // The number argument is always 1 here, so every frame is named "Chart 1".
                GenerateChartFrame(body, scode, 1);
                AddFigureCaption(body, pltcaption, ref nfigs);
                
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
            // Unlike AddPlotFrames, no caption lines are read, so the stream advances only by the
            // two count lines.
            GenerateFrames(body, nplots);
        }

        private static void GenerateFrames(Body body, int nplots)
        {
            for (int iplot = 0; iplot < nplots; iplot++)
            {
                string scode = "rId" + (iplot + 11);
                GenerateChartFrame(body, scode, 1);
            }
        }

        private static void GenerateChartFrame(Body body, string scode, 
                                               int number)
        {
            // Builds one paragraph holding an inline drawing whose graphic data points to a chart
            // part by relationship id; number appears only in the drawing's name.
            Paragraph paragraph = new Paragraph()
            {
                RsidParagraphAddition = "006D0CAF",
                RsidRunAdditionDefault = "00ED3AAB",
                ParagraphId = "143738C1",
                TextId = "48831E94"
            };
            Run run = new Run();
            RunProperties runProperties = new RunProperties();
            NoProof noProof = new NoProof();

            runProperties.Append(noProof);

            Drawing drawing = new Drawing();

            DW.Inline inline = new DW.Inline()
            {
                DistanceFromTop = 0U,
                DistanceFromBottom = 0U,
                DistanceFromLeft = 0U,
                DistanceFromRight = 0U,
                AnchorId = "6938F71E",
                EditId = "011E23EB"
            };
            // Sizes are in EMUs, 914400 per inch: 5943600 gives 6.5 inches wide and 4312920 about
            // 4.72 inches high.
            DW.Extent extent = new DW.Extent()
            {
                Cx = 5943600L,
                Cy = 4312920L
            };
            // Only the bottom edge gets extra room for effects, 11430 EMUs.
            DW.EffectExtent effectExtent = new DW.EffectExtent()
            {
                LeftEdge = 0L,
                TopEdge = 0L,
                RightEdge = 0L,
                BottomEdge = 11430L
            };
            // The drawing id is a fixed value, so every frame gets the same one.
            DW.DocProperties docProperties = new DW.DocProperties()
            {
                Id = 475386328U,
                Name = "Chart " + number.ToString()
            };

            A.NonVisualDrawingPropertiesExtensionList
                nonVisualDrawingPropertiesExtensionList =
                new A.NonVisualDrawingPropertiesExtensionList();
            nonVisualDrawingPropertiesExtensionList.AddNamespaceDeclaration(
                "a", "http://schemas.openxmlformats.org/drawingml/2006/main");

            A.NonVisualDrawingPropertiesExtension
                nonVisualDrawingPropertiesExtension =
                new A.NonVisualDrawingPropertiesExtension()
            {
                Uri = "{FF2B5EF4-FFF2-40B4-BE49-F238E27FC236}"
            };

            // The a16:creationId element is built from literal XML as an unknown element and is
            // written out as given.
            OpenXmlUnknownElement creationId =
                OpenXmlUnknownElement.CreateOpenXmlUnknownElement(
                    "<a16:creationId xmlns:a16=\"http://schemas.microsoft.com/"
                    + "office/drawing/2014/main\" "
                    + "id=\"{EF9DEBE0-E111-054E-2D58-959E43F5464C}\" />");

            nonVisualDrawingPropertiesExtension.Append(
                creationId);
            nonVisualDrawingPropertiesExtensionList.Append(
                nonVisualDrawingPropertiesExtension);
            docProperties.Append(nonVisualDrawingPropertiesExtensionList);

            DW.NonVisualGraphicFrameDrawingProperties
                nonVisualGraphicFrameDrawingProperties =
                new DW.NonVisualGraphicFrameDrawingProperties();

            A.Graphic graphic = new A.Graphic();
            graphic.AddNamespaceDeclaration("a", 
                "http://schemas.openxmlformats.org/drawingml/2006/main");

            A.GraphicData graphicData = new A.GraphicData()
            {
                Uri =
                    "http://schemas.openxmlformats.org/drawingml/2006/chart"
            };

            // scode must equal the relationship id of a ChartPart in the main document part; the
            // chart shows only when the two ids match.
            ChartReference chartReference = new ChartReference()
            {
                Id = scode
            };
            chartReference.AddNamespaceDeclaration("c",
                "http://schemas.openxmlformats.org/drawingml/2006/chart");
            chartReference.AddNamespaceDeclaration("r",
                "http://schemas.openxmlformats.org/officeDocument/2006/"
                    + "relationships");

            graphicData.Append(chartReference);
            graphic.Append(graphicData);
            // Children are appended in the schema's order for an inline drawing: extent, effect
            // extent, doc properties, frame properties, graphic.
            inline.Append(extent);
            inline.Append(effectExtent);
            inline.Append(docProperties);
            inline.Append(nonVisualGraphicFrameDrawingProperties);
            inline.Append(graphic);
            drawing.Append(inline);

            run.Append(runProperties);
            run.Append(drawing);

            paragraph.Append(run);
            body.Append(paragraph);
        }

        // Assumes all plot data is 2-dimensional.
        // Reads one plot and adds a chart for it
        private static void AddPlot(StreamReader sr, 
            MainDocumentPart mainDocumentPart, int iplot, int imarks, 
            ref int nfigs)
        {
            string line;
            // Expected lines: title, x caption, y caption, reversed flag, series count, maximum
            // point count, then for each series its name, its point count and that many x and y
            // line pairs.
            string toptitle = sr.ReadLine();
            string captionX = sr.ReadLine();
            string captionY = sr.ReadLine();
            line = sr.ReadLine();
            int reversed = int.Parse(line);
            line = sr.ReadLine();
            int ncols = int.Parse(line);
            line = sr.ReadLine();
            int nrows = int.Parse(line);
            string[] sname = new string[ncols];
            int[] nrow = new int[ncols];
            // Arrays are sized by nrows, so a series whose point count exceeds nrows throws
            // IndexOutOfRangeException on the first extra point.
            string[ , ] xvalues = new string[ncols, nrows];
            string[ , ] yvalues = new string[ncols, nrows];
            double[, ] dxvalues = new double[ncols, nrows];
            double[, ] dyvalues = new double[ncols, nrows];
            for (int i = 0; i < ncols; i++)
            {
                sname[i] = sr.ReadLine();
                line = sr.ReadLine();
                nrow[i] = int.Parse(line);
                for (int j = 0; j < nrow[i]; j++)
                {
                    line = sr.ReadLine();
                    xvalues[i, j] = line;
                    // Each value is kept both as its original text and as a double; double.Parse
                    // uses the current culture, so the decimal separator in the input must match
                    // it.
                    dxvalues[i, j] = double.Parse(line);
                    line = sr.ReadLine();
                    yvalues[i, j] = line;
                    dyvalues[i, j] = double.Parse(line);
                }
            }

            // With iplot 1 this gives "rId11", the id the frame for loop index 0 refers to.
            string scode = "rId" + (iplot + 10);

             GenerateChart(mainDocumentPart, scode, iplot, imarks, toptitle, 
                           captionX, captionY, reversed, ncols, nrows, sname, 
                           nrow, xvalues, yvalues);
        }

        // Generates (2-D) chart from a given handler
        private static void GenerateChart(MainDocumentPart mainDocumentPart, 
            string sId, int index, int imarks, string toptitle, string captionX, 
            string captionY, int reversed, int ncols, int nrows,
            string[] sname, int[] nrow, 
            string[ , ] xvalues, string[ , ] yvalues)
        {

            // The new chart part is registered under sId, the id a chart frame uses to point at
            // it.
            ChartPart chartPart = mainDocumentPart.AddNewPart<
                ChartPart>(sId);

            // index, imarks and reversed are passed on with the parsed series text to fill the
            // chart part's content.
            GenerateChartPartContent(chartPart, index, imarks, reversed, 
                toptitle, captionX, captionY, ncols, nrows, 
                sname, nrow, 
                xvalues, yvalues);

            // The chart part also gets an external relationship "rId1" to the relative target
            // "Book2"; this id is scoped to the chart part, so it does not clash with the
            // document's ids.
            chartPart.AddExternalRelationship("http://schemas.openxmlformats.org/officeDocument/2006/relationships/oleObject", new System.Uri("Book2",
                System.UriKind.Relative), "rId1");
        }
    }
 }
