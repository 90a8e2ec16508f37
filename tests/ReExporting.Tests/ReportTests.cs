/*
 * Runs ReportClass.Export on tagged text files written to a temporary directory, reopens the .docx
 * it produces with the Open XML SDK, and checks the result. The areas covered are core properties,
 * tables, captions, embedded pictures and scatter charts. Helpers build the input line blocks and
 * pull the visible text or chart parts back out. Each test writes its input, calls Export once,
 * and inspects the read-only document.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using DocumentFormat.OpenXml.Wordprocessing;
using Xunit;
using C = DocumentFormat.OpenXml.Drawing.Charts;
using A = DocumentFormat.OpenXml.Drawing;
using ReExporting;

public class ReportTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own directory, and in.txt
    /// and out.docx are never shared between tests.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory("reexporting").FullName;

    /// <summary>
    /// The delete is recursive so the input, the output and any picture files written by a test go
    /// with the directory.
    /// </summary>
    public void Dispose() => Directory.Delete(dir, true);

    // Writes the input lines to a file, runs the export and opens the .docx it wrote.
    WordprocessingDocument Export(params string[] lines)
    {
        string input = Path.Combine(dir, "in.txt"), output = Path.Combine(dir, "out.docx");
        File.WriteAllLines(input, lines);
        ReportClass.Export(input, output);
        return WordprocessingDocument.Open(output, false);
    }

    /// <summary>
    /// The block layout is: tag, column count 2, row count (cells / 2), caption, header flag,
    /// first-column flag, font size, the figcaption marker, then the cells in row order. For
    /// example, four cells give "2", "2".
    /// </summary>
    static string[] TableBlock(string caption, int header, int col1, int size, params string[] cells) =>
        new[] { "<table>", "2", (cells.Length / 2).ToString(), caption, header.ToString(),
                col1.ToString(), size.ToString(), "<figcaption>" }.Concat(cells).ToArray();

    // The shown text of each element, without field codes; empty paragraphs left out.
    static string Shown(DocumentFormat.OpenXml.OpenXmlElement e) => string.Concat(e.Descendants<Text>().Select(t => t.Text));

    static string[] Texts(Body body) =>
        body.Elements<Paragraph>().Select(Shown).Where(t => t != "").ToArray();

    [Fact]
    public void Program_WritesCoreProperties_AndWithoutArgumentsGivesUsage()
    {
        using (var doc = Export("some text that is skipped"))
        {
            Assert.Equal("Report Author", doc.PackageProperties.Creator);
            Assert.Equal("1", doc.PackageProperties.Revision);
            // The modified time is compared in UTC, so the check passes whatever the local time
            // zone of the machine.
            Assert.Equal(new DateTime(2025, 6, 18, 15, 23, 0, DateTimeKind.Utc), doc.PackageProperties.Modified.Value.ToUniversalTime());
            // A line with no recognised tag adds nothing to the body.
            Assert.Empty(doc.MainDocumentPart.Document.Body.ChildElements);
        }
        // Main with a single argument must report failure through a non-zero return.
        Assert.NotEqual(0, ReportClass.Main(new[] { "only-one.txt" }));
    }

    [Fact]
    public void Table_ShadesFlaggedRowAndColumn_AtTheGivenSize()
    {
        // The first table flags its header row and the second flags its first column. Both are
        // 2×2.
        using var doc = Export(TableBlock("T", 1, 0, 10, "h1", "h2", "a", "b")
            .Concat(TableBlock("T", 0, 1, 12, "c1", "c2", "d", "e")).ToArray());
        var tables = doc.MainDocumentPart.Document.Body.Elements<Table>().ToArray();

        Assert.All(tables, t => Assert.Equal("TableGrid", t.GetFirstChild<TableProperties>().TableStyle.Val));
        string[] Shaded(Table t) => t.Descendants<TableCell>()
            .Where(c => c.TableCellProperties.Elements<Shading>().Any(s => s.Fill == "D9D9D9"))
            .Select(c => c.InnerText).ToArray();
        Assert.Equal(new[] { "h1", "h2" }, Shaded(tables[0]));
        // Header flag 1 shades row one (h1, h2). The first-column flag shades c1 and d, the first
        // cell of each row.
        Assert.Equal(new[] { "c1", "d" }, Shaded(tables[1]));
        // Run font sizes are in half-points, so the given size 10 becomes "20".
        Assert.All(tables[0].Descendants<Run>(), r => Assert.Equal("20", r.RunProperties.FontSize.Val));
    }

    [Fact]
    public void TableCaptions_NumberOnlyTheTablesThatHaveOne()
    {
        using var doc = Export(TableBlock("Alpha", 0, 0, 10, "a", "b")
            .Concat(TableBlock("", 0, 0, 10, "c", "d"))
            .Concat(TableBlock("Beta", 0, 0, 10, "e", "f")).ToArray());
        var body = doc.MainDocumentPart.Document.Body;

        // Only tables with a non-empty caption get a caption paragraph. The middle table is
        // skipped, so "Beta" is numbered 2, not 3.
        Assert.Equal(new[] { "Table 1 - Alpha", "ab", "cd", "Table 2 - Beta", "ef" },
            body.ChildElements.Select(Shown).ToArray());
        var caption = body.GetFirstChild<Paragraph>();
        Assert.Equal("Caption", caption.ParagraphProperties.ParagraphStyleId.Val);
        // The number comes from a SEQ field. Shown reads only Text elements, so the field code
        // itself does not appear in the strings above.
        Assert.Equal(" SEQ Table \\* ARABIC ", caption.Descendants<FieldCode>().Single().Text);
    }

    [Fact]
    public void Table1AndTable0_WriteCellsInRowOrder()
    {
        // These tags use a different line order from TableBlock: counts first, then the figcaption
        // marker, the three numbers, and an fsize marker before the cells.
        using var doc = Export("<table1>", "2", "2", "<figcaption>", "1", "0", "10", "<fsize>", "a1", "b1", "a2", "b2",
                               "<table0>", "1", "3", "<figcaption>", "0", "0", "10", "<fsize>", "x", "y", "z");
        var tables = doc.MainDocumentPart.Document.Body.Elements<Table>().ToArray();

        Assert.Equal(new[] { "a1b1", "a2b2" }, tables[0].Elements<TableRow>().Select(r => r.InnerText));
        Assert.Equal("TableGrid", tables[0].GetFirstChild<TableProperties>().TableStyle.Val);
        Assert.Equal("xyz", tables[1].InnerText);
        var borders = tables[1].GetFirstChild<TableProperties>().TableBorders;
        // A table0 table carries six explicit border elements in place of the TableGrid style.
        Assert.Equal(6, borders.ChildElements.Count);
        Assert.Null(tables[1].GetFirstChild<TableProperties>().TableStyle);
    }

    [Fact]
    public void Pictures_EmbedEachFile_WithNumberedCaptions()
    {
        var files = new[] { "a.png", "b.jpg", "c.bmp" }.Select(n => Path.Combine(dir, n)).ToArray();
        // The bytes are not real images. The test checks only that each file is embedded byte for
        // byte, whatever its extension.
        for (int i = 0; i < files.Length; i++) File.WriteAllBytes(files[i], new byte[] { 1, 2, (byte)i });

        using var doc = Export("<png>", files[0], "Red", "<jpg>", files[1], "Green", "<bmp>", files[2], "Blue");
        var main = doc.MainDocumentPart;
        var blips = main.Document.Body.Descendants<A.Blip>().ToArray();

        Assert.Equal(3, blips.Length);
        for (int i = 0; i < files.Length; i++)
        {
            using var stream = new MemoryStream();
            // Blips are taken in document order, so the i-th blip must point to the part holding
            // the i-th file.
            main.GetPartById(blips[i].Embed).GetStream().CopyTo(stream);
            Assert.Equal(File.ReadAllBytes(files[i]), stream.ToArray());
        }
        Assert.Equal(new[] { "Figure 1 - Red", "Figure 2 - Green", "Figure 3 - Blue" }, Texts(main.Document.Body));
        // Each drawing must get its own DocProperties id; duplicates would collapse this count
        // below 3.
        Assert.Equal(3, main.Document.Body.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties>()
            .Select(p => p.Id.Value).Distinct().Count());
    }

    [Fact]
    public void Picture_MissingFile_ThrowsFileNotFound()
    {
        // A missing picture file must surface as FileNotFoundException and must not be skipped.
        Assert.Throws<FileNotFoundException>(() => Export("<jpg>", Path.Combine(dir, "none.jpg"), "Missing"));
    }

    /// <summary>
    /// Each plot is three titles and three numbers, then its series. Each series is a name, a point
    /// count and that many x,y pairs. For example, s1 has 3 points: (1,2), (2,4) and (3,9).
    /// </summary>
    static readonly string[] TwoPlots =
    {
        "Depth profile", "Time", "Value", "0", "2", "3",
        "s1", "3", "1", "2", "2", "4", "3", "9",
        "s2", "2", "1", "1", "3", "2",
        "Reversed", "Temperature", "Depth", "1", "1", "2",
        "t1", "2", "10", "0", "12", "5",
    };

    static C.ChartSpace[] Charts(WordprocessingDocument doc) =>
        doc.MainDocumentPart.Document.Body.Descendants<C.ChartReference>()
            .Select(r => ((ChartPart)doc.MainDocumentPart.GetPartById(r.Id)).ChartSpace).ToArray();

    [Fact]
    public void PlotFrames_GiveTheirCharts_WithCaptions()
    {
        using var doc = Export(new[] { "<plotframes>", "2", "1", "First", "Second" }.Concat(TwoPlots).ToArray());
        var charts = Charts(doc);

        Assert.Equal(2, charts.Length);
        var first = charts[0].Descendants<C.ScatterChartSeries>().ToArray();
        Assert.Equal(new[] { "s1", "s2" }, first.Select(s => s.GetFirstChild<C.SeriesText>().Descendants<C.NumericValue>().Single().Text));
        Assert.Equal(new[] { "1", "2", "3" }, first[0].GetFirstChild<C.XValues>().Descendants<C.NumericValue>().Select(v => v.Text));
        Assert.Equal(new[] { "1", "2" }, first[1].GetFirstChild<C.YValues>().Descendants<C.NumericValue>().Select(v => v.Text));
        // Series take theme accent colours in order, and their markers follow in order too.
        Assert.Equal(new[] { A.SchemeColorValues.Accent1, A.SchemeColorValues.Accent2 },
            first.Select(s => s.Descendants<A.SchemeColor>().Single().Val.Value));
        Assert.Equal(new[] { C.MarkerStyleValues.Circle, C.MarkerStyleValues.Square },
            first.Select(s => s.Descendants<C.Symbol>().Single().Val.Value));
        Assert.Equal(new[] { "Depth profile", "Time", "Value" }, charts[0].Descendants<C.Title>().Select(t => t.InnerText));
        Assert.Equal(new[] { "Reversed", "Temperature", "Depth" }, charts[1].Descendants<C.Title>().Select(t => t.InnerText));
        // Each chart has two axes. Only the second axis of the second plot, whose first number is
        // 1, is reversed to MaxMin.
        Assert.Equal(new[] { C.OrientationValues.MinMax, C.OrientationValues.MinMax, C.OrientationValues.MinMax, C.OrientationValues.MaxMin },
            charts.SelectMany(c => c.Descendants<C.Orientation>()).Select(o => o.Val.Value));
        Assert.Equal(new[] { "Figure 1 - First", "Figure 2 - Second" }, Texts(doc.MainDocumentPart.Document.Body));
        // Every chart part must pass schema validation with no errors.
        Assert.All(doc.MainDocumentPart.ChartParts, p => Assert.Empty(new OpenXmlValidator().Validate(p)));
    }

    [Fact]
    public void Plots_GiveTheirCharts_WithoutCaptions()
    {
        using var doc = Export(new[] { "<plots>", "2", "0" }.Concat(TwoPlots).ToArray());

        Assert.Equal(new[] { "Depth profile", "Reversed" },
            Charts(doc).Select(c => c.Descendants<C.Title>().First().InnerText));
        Assert.Empty(Texts(doc.MainDocumentPart.Document.Body));
        // With the flag after the plot count set to 0, every series gets marker style None.
        Assert.All(Charts(doc).SelectMany(c => c.Descendants<C.Symbol>()), s => Assert.Equal(C.MarkerStyleValues.None, s.Val.Value));
    }

    [Fact]
    public void Plot_NonNumericValue_ThrowsFormat()
    {
        // The x value "one" cannot be parsed as a number, so the export must throw rather than
        // write the chart.
        Assert.Throws<FormatException>(() =>
            Export("<plots>", "1", "1", "Title", "X", "Y", "0", "1", "1", "s", "1", "one", "2"));
    }
}
