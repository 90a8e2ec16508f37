/*
 * Turns a line-based report text file into a Word .docx using the Open XML SDK. Main checks the
 * arguments and calls Export, which creates the package and its styles, then reads the input one
 * line at a time. When a line is a tag, Export passes the same StreamReader to that block's
 * method, which reads the block's own lines and appends to the body. The reader then carries on
 * after that block. Counters passed by ref keep table and figure numbering running across blocks.
 * Pictures are stored as image parts by InsertAPicture, and AddImageToBody then places each one as
 * an inline drawing that references its part by relationship id.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

namespace ReExporting
{
    public partial class ReportClass
    {
        /// <summary>
        /// Returns 1 and prints usage when there are fewer than two arguments; any extra arguments
        /// are ignored. Exceptions thrown by Export are not caught, so a bad input ends the process
        /// with an exception instead of a return code.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: ReExporting INPUT.txt OUTPUT.docx");
                return 1;
            }
            Export(args[0], args[1]);
            return 0;
        }

        /// <summary>
        /// Writes the report text file at inputPath as a Word document at outputPath. A line that is
        /// exactly a block tag hands the reader to that block's method; any other line is skipped.
        /// The table, figure and plot counters carry over from block to block.
        /// </summary>
        public static void Export(string inputPath, string outputPath)
        {
            // The document is written to outputPath when this using block disposes it. An
            // exception from a block method still disposes it, but only after the rest of the
            // input has been skipped.
            using (WordprocessingDocument wordprocessingDocument =
                WordprocessingDocument.Create(outputPath, WordprocessingDocumentType.Document))
            {
                MainDocumentPart mainPart = wordprocessingDocument.AddMainDocumentPart();
                mainPart.Document = new Document(new Body());
                Body body = mainPart.Document.Body;

                // The two style ids that the blocks name: "Caption" for captions, and "TableGrid"
                // for tables with single borders.
                StyleDefinitionsPart stylesPart = mainPart.AddNewPart<StyleDefinitionsPart>();
                // The styles part replaces whatever styles the new package had. Border Size is in
                // eighths of a point, so 4 gives half-point grid lines.
                stylesPart.Styles = new Styles(
                    new Style(new StyleName() { Val = "caption" })
                    {
                        Type = StyleValues.Paragraph,
                        StyleId = "Caption"
                    },
                    new Style(
                        new StyleName() { Val = "Table Grid" },
                        new StyleTableProperties(new TableBorders(
                            new TopBorder { Val = BorderValues.Single, Size = 4 },
                            new LeftBorder { Val = BorderValues.Single, Size = 4 },
                            new BottomBorder { Val = BorderValues.Single, Size = 4 },
                            new RightBorder { Val = BorderValues.Single, Size = 4 },
                            new InsideHorizontalBorder { Val = BorderValues.Single, Size = 4 },
                            new InsideVerticalBorder { Val = BorderValues.Single, Size = 4 })))
                    {
                        Type = StyleValues.Table,
                        StyleId = "TableGrid"
                    });

                SetPackageProperties(wordprocessingDocument);

                // itable counts only captioned tables from AddTable. nfigs is shared by the
                // pictures and the plot blocks, so figure numbers run through both kinds.
                int itable = 0, nfigs = 0, nplots = 0, imarks = 0;
                using (StreamReader sr = new StreamReader(inputPath))
                {
                    string line;
                    // Tags are matched exactly, so a tag with trailing spaces or a different case
                    // is treated as an ordinary line and skipped.
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line == "<table>") AddTable(sr, body, ref itable);
                        else if (line == "<table1>") AddTable1(sr, body);
                        else if (line == "<table0>") AddTable0(sr, body);
                        else if (line == "<png>") AddPngImage(sr, wordprocessingDocument, ref nfigs);
                        else if (line == "<jpg>") AddJpgImage(sr, wordprocessingDocument, ref nfigs);
                        else if (line == "<bmp>") AddBmpImage(sr, wordprocessingDocument, ref nfigs);
                        else if (line == "<plotframes>" || line == "<plots>")
                        {
                            if (line == "<plots>") AddPlots(sr, body, ref nplots, ref imarks);
                            else AddPlotFrames(sr, body, ref nplots, ref imarks, ref nfigs);
                            // The frame at index k points at the chart that AddPlot registers for
                            // iplot = k + 1, so the plots are read from 1 on.
                            for (int iplot = 1; iplot <= nplots; iplot++)
                            {
                                // imarks is passed by value here, so the plots all receive the
                                // value left by the AddPlots or AddPlotFrames call above.
                                AddPlot(sr, mainPart, iplot, imarks, ref nfigs);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The block holds a row count, a column count, a caption, a header-shading flag, a
        /// first-column-shading flag, a font size in points and one line that is read and dropped.
        /// After these come rows × cols cell lines, row by row. With 2 rows and 3 columns, six cell
        /// lines follow the seven header lines.
        /// </summary>
        static void AddTable(StreamReader sr, Body body, ref int itable)
        {
            // Create an empty table.
            Table table = new Table();

            // Create a TableProperties object and specify its border information.
            TableProperties tblProp = new TableProperties(
                new TableStyle() { Val = "TableGrid" },
                new TableWidth() { Width = "0", Type = TableWidthUnitValues.Auto },
                new TableLook()
                {
                    Val = "04A0",
                    FirstRow = true,
                    LastRow = false,
                    FirstColumn = true,
                    LastColumn = false,
                    NoHorizontalBand = false,
                    NoVerticalBand = true
                });

            string line;
            // Captions
            line = sr.ReadLine();
            // Int32.Parse throws on text that is not a number, and on null if the file ends inside
            // the block. Nothing here catches it, so the export stops.
            int nRows = Int32.Parse(line);
            line = sr.ReadLine();
            int nCols = Int32.Parse(line);
            string caption = sr.ReadLine();
            line = sr.ReadLine();
            int boldHeader = Int32.Parse(line);
            line = sr.ReadLine();
            int boldCol1 = Int32.Parse(line);
            line = sr.ReadLine();
            int fSize = Int32.Parse(line);
            sr.ReadLine(); // figcaption tag

            // With an empty caption no caption paragraph is added and itable stays as it was.
            if (caption != "")
            {
                AddTableCaption(body, caption, ref itable);
            }


            // The 9350-twip grid is split by integer division. With 4 columns each is 2337 twips,
            // and the 2 left over are dropped. A column count of 0 throws DivideByZeroException
            // before any cell is read.
            int iwidth = 9350 / nCols;
            TableGrid grid = new TableGrid();
            for (int i = 0; i < nCols; i++)
            {
                grid.Append(new GridColumn() { Width = iwidth.ToString() });
            }
            table.Append(tblProp);
            table.Append(grid);

            for (int j = 0; j < nRows; j++)
            {
                TableRow tr = new TableRow { RsidTableRowMarkRevision = "0001124A", RsidTableRowAddition = "0001124A", RsidTableRowProperties = "0001124A", ParagraphId = "62701AD3", TextId = "77777777" };
                for (int i = 0; i < nCols; i++)
                {
                    line = sr.ReadLine();
                    TableCell tc = new TableCell();
                    // Each cell's own width is fixed at 4675 twips whatever nCols is, while the
                    // grid columns above are sized from nCols.
                    TableCellProperties tcp = new TableCellProperties(
                        new TableCellWidth() { Width = "4675", Type = TableWidthUnitValues.Dxa });
                    // if first row add Grey shading
                    if (j == 0 && boldHeader == 1)
                    {
                        Shading shading = new Shading() { Val = ShadingPatternValues.Clear, Color = "auto", Fill = "D9D9D9" };
                        tcp.Append(shading);
                    }
                    if (i == 0 && boldCol1 == 1)
                    {
                        Shading shading = new Shading() { Val = ShadingPatternValues.Clear, Color = "auto", Fill = "D9D9D9" };
                        tcp.Append(shading);
                    }

                    Paragraph p = new Paragraph { RsidParagraphMarkRevision = "0001124A", RsidParagraphAddition = "0001124A", RsidParagraphProperties = "0001124A", RsidRunAdditionDefault = "0001124A", ParagraphId = "221D7D90", TextId = "77777777" };
                    // paragraph properties for the font size
                    ParagraphProperties pProperties = new ParagraphProperties();
                    ParagraphMarkRunProperties markProps = new ParagraphMarkRunProperties();
                    // Word font sizes are in half-points, so a size of 11 gives "22". The size
                    // goes both on the paragraph mark and on the run, so an empty cell's line
                    // height follows it too.
                    string sfsize = (fSize * 2).ToString();
                    FontSize fontSize = new FontSize() { Val = sfsize };
                    markProps.Append(fontSize);
                    pProperties.Append(markProps);
                    Run run = new Run();
                    RunProperties runProperties = new RunProperties();
                    FontSize fontSize2 = new FontSize() { Val = sfsize };
                    runProperties.Append(fontSize2);
                    Text text = new Text(line);
                    run.Append(runProperties);
                    run.Append(text);
                    p.Append(pProperties);
                    p.Append(run);
                    // add tcp
                    tc.Append(tcp);
                    tc.Append(p);
                    // add cell to table row
                    tr.Append(tc);
                }
                // add row to table
                table.Append(tr);
            }
            body.Append(table);

        }

        /// <summary>
        /// This is a two-column layout. Its grid is fixed at two 4675-twip columns, which total the
        /// same 9350 twips as AddTable. The header is the row count, the column count, a dropped
        /// line, the two shading flags, a font-size line that must parse as an integer, and another
        /// dropped line. The cells follow row by row, with no caption and no font size on them.
        /// </summary>
        static void AddTable1(StreamReader sr, Body body)
        {
            // Create an empty table.
            Table table1 = new Table();

            // Create a TableProperties object and specify its border information.
            TableProperties tblProp1 = new TableProperties(
                new TableStyle() { Val = "TableGrid" },
                new TableWidth() { Width = "0", Type = TableWidthUnitValues.Auto },
                new TableLook()
                {
                    Val = "04A0",
                    FirstRow = true,
                    LastRow = false,
                    FirstColumn = true,
                    LastColumn = false,
                    NoHorizontalBand = false,
                    NoVerticalBand = true
                });

            TableGrid tgrid1 = new TableGrid();
            GridColumn gcol11 = new GridColumn { Width = "4675" };
            GridColumn gcol12 = new GridColumn { Width = "4675" };
            tgrid1.Append(gcol11);
            tgrid1.Append(gcol12);

            table1.Append(tblProp1);
            table1.Append(tgrid1);

            string line;
            // Captions
            line = sr.ReadLine();
            int nRows = Int32.Parse(line);
            line = sr.ReadLine();
            int nCols = Int32.Parse(line);
            sr.ReadLine(); // figcaption tag
            line = sr.ReadLine();
            int boldHeader = Int32.Parse(line);
            line = sr.ReadLine();
            int boldCol1 = Int32.Parse(line);
            line = sr.ReadLine();
            int fSize = Int32.Parse(line);
            sr.ReadLine(); // f-size tag
            for (int j = 0; j < nRows; j++)
            {
                TableRow tr1 = new TableRow { RsidTableRowMarkRevision = "0001124A", RsidTableRowAddition = "0001124A", RsidTableRowProperties = "0001124A", ParagraphId = "62701AD3", TextId = "77777777" };
                // nCols cells are read and added per row even when nCols is not 2; only the grid
                // stays at two columns.
                for (int i = 0; i < nCols; i++)
                {
                    line = sr.ReadLine();
                    TableCell tc1 = new TableCell();
                    TableCellProperties tcp1 = new TableCellProperties(
                        new TableCellWidth() { Width = "4675", Type = TableWidthUnitValues.Dxa });
                    // if first row add Grey shading
                    if (j == 0 && boldHeader == 1)
                    {
                        Shading shading1 = new Shading() { Val = ShadingPatternValues.Clear, Color = "auto", Fill = "D9D9D9" };
                        tcp1.Append(shading1);
                    }
                    if (i == 0 && boldCol1 == 1)
                    {
                        Shading shading1 = new Shading() { Val = ShadingPatternValues.Clear, Color = "auto", Fill = "D9D9D9" };
                        tcp1.Append(shading1);
                    }

                    Paragraph p1 = new Paragraph { RsidParagraphMarkRevision = "0001124A", RsidParagraphAddition = "0001124A", RsidParagraphProperties = "0001124A", RsidRunAdditionDefault = "0001124A", ParagraphId = "221D7D90", TextId = "77777777" };
                    Run run1 = new Run();
                    Text text1 = new Text(line);

                    run1.Append(text1);
                    p1.Append(run1);
                    tc1.Append(tcp1);
                    tc1.Append(p1);

                    tr1.Append(tc1);
                }
                table1.Append(tr1);

            }
            body.Append(table1);
        }
       
        /// <summary>
        /// The table has no style, so its borders come from its own properties. Size 12 eighths of
        /// a point gives 1.5-point lines, thicker than the TableGrid style's. Cells hold only text,
        /// with no shading, width or font size.
        /// </summary>
        static void AddTable0(StreamReader sr, Body body)
        {
            Table table0 = new Table();

            table0.AppendChild<TableProperties>(new TableProperties(
                new TableBorders(
                    new TopBorder
                    {
                        Val = BorderValues.Single,
                        Size = 12
                    },
                    new BottomBorder
                    {
                        Val = BorderValues.Single,
                        Size = 12
                    },
                    new LeftBorder
                    {
                        Val = BorderValues.Single,
                        Size = 12
                    },
                    new RightBorder
                    {
                        Val = BorderValues.Single,
                        Size = 12
                    },
                    new InsideHorizontalBorder
                    {
                        Val = BorderValues.Single,
                        Size = 12
                    },
                    new InsideVerticalBorder
                    {
                        Val = BorderValues.Single,
                        Size = 12
                    }
                    )
                    ));

            string line;

            // Captions
            line = sr.ReadLine();
            int nRows = Int32.Parse(line);
            line = sr.ReadLine();
            int nCols = Int32.Parse(line);
            sr.ReadLine(); // figcaption tag
            line = sr.ReadLine();
            int boldHeader = Int32.Parse(line);
            line = sr.ReadLine();
            int boldCol1 = Int32.Parse(line);
            line = sr.ReadLine();
            int fSize = Int32.Parse(line);
            sr.ReadLine(); // f-size tag
            for (int j = 0; j < nRows; j++)
            {
                TableRow tr = new TableRow();
                for (int i = 0; i < nCols; i++)
                {
                    line = sr.ReadLine();
                    TableCell tc = new TableCell();
                    tc.Append(new Paragraph(new Run(new Text(line))));
                    tr.Append(tc);
                }
                table0.Append(tr);
            }
            body.Append(table0);
        }

        /// <summary>
        /// The block is two lines: the image file path, then the caption. The picture is appended
        /// before the caption, so the caption sits below the image.
        /// </summary>
        private static void AddBmpImage(StreamReader sr, WordprocessingDocument wordprocessingDocument, ref int nfigs)
        {
            String fileName;
            fileName = sr.ReadLine();
            InsertAPicture(wordprocessingDocument, fileName, ImagePartType.Bmp);

            String caption;
            caption = sr.ReadLine();
            AddFigureCaption(wordprocessingDocument.MainDocumentPart.Document.Body, caption, ref nfigs);
        }

        /// <summary>
        /// Same two-line block as the BMP form; only the image part type differs.
        /// </summary>
        private static void AddJpgImage(StreamReader sr, WordprocessingDocument wordprocessingDocument, ref int nfigs)
        {
            String fileName;
            fileName = sr.ReadLine();
            InsertAPicture(wordprocessingDocument, fileName, ImagePartType.Jpeg);

            String caption;
            caption = sr.ReadLine();
            AddFigureCaption(wordprocessingDocument.MainDocumentPart.Document.Body, caption, ref nfigs);
        }

        /// <summary>
        /// Same two-line block as the BMP form; only the image part type differs.
        /// </summary>
        private static void AddPngImage(StreamReader sr, WordprocessingDocument wordprocessingDocument, ref int nfigs)
        {
            String fileName;
            fileName = sr.ReadLine();
            
            
                InsertAPicture(wordprocessingDocument, fileName, ImagePartType.Png);

            String caption;
            caption = sr.ReadLine();
            AddFigureCaption(wordprocessingDocument.MainDocumentPart.Document.Body, caption, ref nfigs);
        }

        /// <summary>
        /// The image part is created first and filled by copying the file's bytes. The file is
        /// closed before the drawing is built. FileMode.Open throws if the path does not exist, and
        /// a relative path is resolved against the process's current directory.
        /// </summary>
        static void InsertAPicture(WordprocessingDocument wordprocessingDocument, string fileName, ImagePartType imagePartType)
        {
            MainDocumentPart mainPart = wordprocessingDocument.MainDocumentPart;

            ImagePart imagePart = mainPart.AddImagePart(imagePartType);

            using (FileStream stream = new FileStream(fileName, FileMode.Open))
            {
                imagePart.FeedData(stream);
            }

            // GetIdOfPart returns the relationship id that the drawing's blip must name to show
            // this part's data.
            AddImageToBody(wordprocessingDocument, mainPart.GetIdOfPart(imagePart));
        }

        /// <summary>
        /// Appends a paragraph holding the image part relationshipId as an inline picture, stretched
        /// to the chart frames' size (5943600 by 4312920 EMU).
        /// </summary>
        static void AddImageToBody(WordprocessingDocument wordDoc, string relationshipId)
        {
            Body body = wordDoc.MainDocumentPart.Document.Body;
            // At 914400 EMU per inch this box is 6.5 inches wide and about 4.72 inches tall. The
            // stretch fill scales every image to exactly this box, so an image with a different
            // aspect ratio is distorted rather than padded.
            long cx = 5943600L, cy = 4312920L;
            // Every drawing adds one docPr, so one more than their count is an id that no earlier
            // picture holds.
            UInt32Value id = (UInt32)body.Descendants<DW.DocProperties>().Count() + 1;
            string name = "Picture " + id.ToString();

            Drawing drawing = new Drawing(
                new DW.Inline(
                    new DW.Extent() { Cx = cx, Cy = cy },
                    new DW.EffectExtent() { LeftEdge = 0L, TopEdge = 0L, RightEdge = 0L, BottomEdge = 0L },
                    new DW.DocProperties() { Id = id, Name = name },
                    new DW.NonVisualGraphicFrameDrawingProperties(
                        new A.GraphicFrameLocks() { NoChangeAspect = true }),
                    new A.Graphic(
                        new A.GraphicData(
                            new PIC.Picture(
                                new PIC.NonVisualPictureProperties(
                                    new PIC.NonVisualDrawingProperties() { Id = 0U, Name = name },
                                    new PIC.NonVisualPictureDrawingProperties()),
                                new PIC.BlipFill(
                                    new A.Blip() { Embed = relationshipId },
                                    new A.Stretch(new A.FillRectangle())),
                                new PIC.ShapeProperties(
                                    new A.Transform2D(
                                        new A.Offset() { X = 0L, Y = 0L },
                                        new A.Extents() { Cx = cx, Cy = cy }),
                                    new A.PresetGeometry(new A.AdjustValueList())
                                    { Preset = A.ShapeTypeValues.Rectangle })))
                        { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))
                {
                    DistanceFromTop = 0U,
                    DistanceFromBottom = 0U,
                    DistanceFromLeft = 0U,
                    DistanceFromRight = 0U
                });

            // Each picture gets its own paragraph at the end of the body. This is why the caption
            // that the image methods add afterwards lands below it.
            body.Append(new Paragraph(new Run(drawing)));
        }
    }
}
