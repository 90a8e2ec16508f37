/*
 * Builds the XML for a scatter chart and stores it in a chart part, linking each series to cells
 * of a sheet named Page_1 while also caching the values in the chart itself.
 * GenerateChartPartContent copies each column out of the two-dimensional input arrays and passes
 * it to GenerateScatterSeries, which writes the name, X and Y references and their caches through
 * GetExcelColumnName and GetNumberingCache. The series number then picks a color through GetColor
 * and a marker through GetShape. GenerateValueAxis and GenerateChartTitle build the two axes and
 * the titles, and SetPackageProperties fills the package's metadata.
 */
using System;
using System.Xml;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Charts;
using Index = DocumentFormat.OpenXml.Drawing.Charts.Index;

namespace ReExporting
{
	public partial class ReportClass
	{
		
/// <summary>
/// Converts a 1-based column number into letters in base 26 with no zero digit. For 28, the
/// remainder 27 % 26 = 1 gives 'B' and leaves (28 - 1) / 26 = 1, which gives 'A', so the result is
/// "AB". For 26 the result is "Z". A number of zero or less returns an empty string.
/// </summary>
static	string GetExcelColumnName(int columnNumber)
{
    string columnName = "";

    while (columnNumber > 0)
    {
        int modulo = (columnNumber - 1) % 26;
        columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
        columnNumber = (columnNumber - modulo) / 26;
    }

    return columnName;
}

/// <summary>
/// Cycles through 12 theme colors by series number, so 13 wraps back to Accent1 and 14 to Accent2.
/// A number of zero or less stays Accent1.
/// </summary>
static	SchemeColorValues GetColor(int Number)
{
    SchemeColorValues schemeValue = SchemeColorValues.Accent1;

    if (Number > 0)
    {
        int colorNumber = (Number - 1) % 12 + 1;

        if (colorNumber == 1) schemeValue = SchemeColorValues.Accent1;
        if (colorNumber == 2) schemeValue = SchemeColorValues.Accent2;
        if (colorNumber == 3) schemeValue = SchemeColorValues.Accent3;
        if (colorNumber == 4) schemeValue = SchemeColorValues.Accent4;
        if (colorNumber == 5) schemeValue = SchemeColorValues.Accent5;
        if (colorNumber == 6) schemeValue = SchemeColorValues.Accent6;
        if (colorNumber == 7) schemeValue = SchemeColorValues.Dark1;
        if (colorNumber == 8) schemeValue = SchemeColorValues.Dark2;
        if (colorNumber == 9) schemeValue = SchemeColorValues.Light1;
        if (colorNumber == 10) schemeValue = SchemeColorValues.Light2;
        if (colorNumber == 11) schemeValue = SchemeColorValues.Text1;
        if (colorNumber == 12) schemeValue = SchemeColorValues.Text2;
    }

    return schemeValue;
}

/// <summary>
/// A marker flag of 0 always gives no symbol. Otherwise nine shapes cycle by series number, so 10
/// wraps back to Circle. A number of zero or less with the flag set leaves Auto, which lets the
/// chart choose.
/// </summary>
static	MarkerStyleValues GetShape(int Number, int marker)
{
    MarkerStyleValues markerStyle = MarkerStyleValues.Auto;

    if (marker == 0)
    {
        markerStyle = MarkerStyleValues.None;
    }
    else if (Number > 0)
    {
        int shapeNumber = (Number - 1) % 9 + 1;

        if (shapeNumber == 1) markerStyle = MarkerStyleValues.Circle;
        if (shapeNumber == 2) markerStyle = MarkerStyleValues.Square;
        if (shapeNumber == 3) markerStyle = MarkerStyleValues.Triangle;
        if (shapeNumber == 4) markerStyle = MarkerStyleValues.Diamond;
        if (shapeNumber == 5) markerStyle = MarkerStyleValues.Plus;
        if (shapeNumber == 6) markerStyle = MarkerStyleValues.Star;
        if (shapeNumber == 7) markerStyle = MarkerStyleValues.X;
        if (shapeNumber == 8) markerStyle = MarkerStyleValues.Dash;
        if (shapeNumber == 9) markerStyle = MarkerStyleValues.Dot;
    }

    return markerStyle;
}

/// <summary>
/// Expects i to start at 1. Series i takes its name from column 2i at row 5, its X values from
/// column 2i-1 and its Y values from column 2i, starting at row 6. For i = 2 and nval = 3 the
/// formulas are Page_1!$D$5, Page_1!$C$6:$C$8 and Page_1!$D$6:$D$8.
/// </summary>
static	ScatterChartSeries GenerateScatterSeries(int i, int imarker, string sname, int nval, string[] valx, string[] valy)
{
    var scatterChartSeries1 = new ScatterChartSeries();
    // Index and order are 0-based, so the first series gets 0.
    UInt32 sn = (UInt32)(i - 1);
    var index1 = new Index() { Val = sn };
    var order1 = new Order() { Val = sn };

    SeriesText seriesText1 = new SeriesText();

    StringReference stringReference1 = new StringReference();
    Formula formula1 = new Formula();
    string refname = GetExcelColumnName(2 * i);  
    int irow = 5;
    string trow = irow.ToString();
    formula1.Text = "Page_1!$" + refname + "$" + trow;

    StringCache stringCache1 = new StringCache();
    // The name cache always holds exactly one point, the series name.
    PointCount pointCount1 = new PointCount() { Val = 1U };

    StringPoint stringPoint1 = new StringPoint() { Index = 0U };
    NumericValue numericValue1 = new NumericValue();
    numericValue1.Text = sname;

    stringPoint1.Append(numericValue1);

    stringCache1.Append(pointCount1);
    stringCache1.Append(stringPoint1);

    stringReference1.Append(formula1);
    stringReference1.Append(stringCache1);

    seriesText1.Append(stringReference1);

    XValues xValues1 = new XValues();

    NumberReference numberReference1 = new NumberReference();
    Formula formula2 = new Formula();
    refname = GetExcelColumnName(2 * i - 1);
    // lastrow is taken before irow moves to the first data row, so the range covers nval rows,
    // from 6 to 5 + nval.
    int lastrow = nval + irow;
    irow++;
    trow = irow.ToString();
    string lrow = lastrow.ToString();
    formula2.Text = "Page_1!$" + refname + "$" + trow + ":$" + refname + "$" + lrow;

    // Only the first nval entries of valx are cached, so the array must hold at least that many.
    var numberingCache1 = GetNumberingCache(nval, valx);

    numberReference1.Append(formula2);
    numberReference1.Append(numberingCache1);

    xValues1.Append(numberReference1);

    YValues yValues1 = new YValues();

    NumberReference numberReference2 = new NumberReference();
    Formula formula3 = new Formula();
    // Y uses the same rows as X, in the column to its right.
    refname = GetExcelColumnName(2 * i);
    formula3.Text = "Page_1!$" + refname + "$" + trow + ":$" + refname + "$" + lrow;

    var numberingCache2 = GetNumberingCache(nval, valy);

    numberReference2.Append(formula3);
    numberReference2.Append(numberingCache2);

    yValues1.Append(numberReference2);
    Smooth smooth1 = new Smooth() { Val = false };

    ScatterSerExtensionList scatterSerExtensionList1 = new ScatterSerExtensionList();

    // The extension carries a c16 uniqueId element parsed from raw markup. The SDK treats that
    // element as unknown, so it is passed through as written.
    ScatterSerExtension scatterSerExtension1 = new ScatterSerExtension() { Uri = "{C3380CC4-5D6E-409C-BE32-E72D297353CC}" };
    scatterSerExtension1.AddNamespaceDeclaration("c16", "http://schemas.microsoft.com/office/drawing/2014/chart");
    var uniqueId1 = OpenXmlUnknownElement.CreateOpenXmlUnknownElement("<c16:uniqueId val=\"{00000000-BB16-4199-8178-C93308F4293E}\" xmlns:c16=\"http://schemas.microsoft.com/office/drawing/2014/chart\" />");

    scatterSerExtension1.Append(uniqueId1);

    scatterSerExtensionList1.Append(scatterSerExtension1);
    scatterChartSeries1.Append(index1);
    scatterChartSeries1.Append(order1);
    scatterChartSeries1.Append(seriesText1);
    // With markers off, a marker with no symbol goes between tx and xVal here. The caller later
    // inserts spPr right after tx, which places it before this marker, as the schema orders them.
    if (imarker == 0)
    {
        Marker marker1 = new Marker();
        Symbol symbol1 = new Symbol() { Val = MarkerStyleValues.None };

        marker1.Append(symbol1);
        scatterChartSeries1.Append(marker1);
    }
    scatterChartSeries1.Append(xValues1);
    scatterChartSeries1.Append(yValues1);
    scatterChartSeries1.Append(smooth1);
    scatterChartSeries1.Append(scatterSerExtensionList1);


    return scatterChartSeries1;
}

// Fills a chart part with one scatter chart: a series per column, its X values from xvalues
// and its Y values from yvalues, a titled value axis for each, and a legend.
static	void GenerateChartPartContent(ChartPart chartPart, int index, int imarks, int reversed,
    string toptitle, string captionX, string captionY, int ncols, int nrows,
    string[] sname, int[] nrow, string[ , ] xvalues, string[ , ] yvalues)
{
    // These ids must match the AxisId and CrossingAxis values given to GenerateValueAxis, or the
    // series would point at axes that do not exist.
    UInt32 axisX = 1, axisY = 2;
    ScatterChart scatterChart = new ScatterChart(
        new ScatterStyle() { Val = ScatterStyleValues.LineMarker },
        new VaryColors() { Val = false });

    // sname, nrow and the first dimension of both value arrays need at least ncols entries. Their
    // second dimension needs at least nrows.
    for (int i = 1; i <= ncols; i++)
    {
        string[] valx = new string[nrows];
        string[] valy = new string[nrows];
        for (int j = 0; j < nrows; j++)
        {
            valx[j] = xvalues[i - 1, j];
            valy[j] = yvalues[i - 1, j];
        }
        // nrow[i - 1] sets how many points this series has. Any cells in valx and valy past that
        // count are copied but not used.
        ScatterChartSeries series = GenerateScatterSeries(i, imarks, sname[i - 1], nrow[i - 1], valx, valy);

        // The schema puts spPr, then marker, after tx and before xVal.
        ChartShapeProperties shapeProperties = new ChartShapeProperties(
            new Outline(new SolidFill(new SchemeColor() { Val = GetColor(i) })));
        // GenerateScatterSeries always adds SeriesText, so this insertion point exists.
        series.InsertAfter(shapeProperties, series.GetFirstChild<SeriesText>());
        if (imarks != 0)
        {
            // With markers on, a shaped symbol follows spPr. With markers off, the no-symbol
            // marker from GenerateScatterSeries stays in place.
            series.InsertAfter(new Marker(new Symbol() { Val = GetShape(i, imarks) }), shapeProperties);
        }
        scatterChart.Append(series);
    }
    scatterChart.Append(new AxisId() { Val = axisX });
    scatterChart.Append(new AxisId() { Val = axisY });

    // When reversed is 1 the Y axis runs from top to bottom.
    OrientationValues orientationY = reversed == 1 ? OrientationValues.MaxMin : OrientationValues.MinMax;

    // Inside the chart, the elements follow the order the schema requires: title,
    // autoTitleDeleted, plotArea, legend, plotVisOnly, dispBlanksAs. The plot area holds the chart
    // before its two axes.
    ChartSpace chartSpace = new ChartSpace(
        new RoundedCorners() { Val = false },
        new DocumentFormat.OpenXml.Drawing.Charts.Chart(
            GenerateChartTitle(toptitle),
            new AutoTitleDeleted() { Val = false },
            new PlotArea(
                new Layout(),
                scatterChart,
                GenerateValueAxis(axisX, axisY, OrientationValues.MinMax, AxisPositionValues.Bottom, captionX),
                GenerateValueAxis(axisY, axisX, orientationY, AxisPositionValues.Left, captionY)),
            new Legend(
                new LegendPosition() { Val = LegendPositionValues.Right },
                new Overlay() { Val = false }),
            new PlotVisibleOnly() { Val = true },
            // A column shorter than the others leaves blank cells in the chart's data table.
            new DisplayBlanksAs() { Val = DisplayBlanksAsValues.Gap }),
        // rId1 is the workbook link that GenerateChart adds, which the series formulas refer to.
        new ExternalData(new AutoUpdate() { Val = false }) { Id = "rId1" });
    // These prefixes make the saved XML use c, a and r instead of generated ones.
    chartSpace.AddNamespaceDeclaration("c", "http://schemas.openxmlformats.org/drawingml/2006/chart");
    chartSpace.AddNamespaceDeclaration("a", "http://schemas.openxmlformats.org/drawingml/2006/main");
    chartSpace.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");

    chartPart.ChartSpace = chartSpace;
}

/// <summary>
/// A scatter chart needs value axes on both sides, so both are built here. Each axis names the
/// other as its crossing axis and crosses it at zero. The caption becomes the axis title.
/// </summary>
static	ValueAxis GenerateValueAxis(UInt32 id, UInt32 crossId, OrientationValues orientation,
    AxisPositionValues position, string caption)
{
    return new ValueAxis(
        new AxisId() { Val = id },
        new Scaling(new Orientation() { Val = orientation }),
        new Delete() { Val = false },
        new AxisPosition() { Val = position },
        GenerateChartTitle(caption),
        new NumberingFormat() { FormatCode = "General", SourceLinked = true },
        new TickLabelPosition() { Val = TickLabelPositionValues.NextTo },
        new CrossingAxis() { Val = crossId },
        new Crosses() { Val = CrossesValues.AutoZero },
        new CrossBetween() { Val = CrossBetweenValues.MidpointCategory });
}

/// <summary>
/// Wraps plain text in a rich-text title with default body and list properties. The title does not
/// overlay the plot.
/// </summary>
static	Title GenerateChartTitle(string text)
{
    return new Title(
        new ChartText(new RichText(
            new BodyProperties(),
            new ListStyle(),
            new Paragraph(new Run(new Text(text))))),
        new Overlay() { Val = false });
}

/// <summary>
/// Appends a count and then nval string points, indexed from 0, to an existing cache. The values
/// are not trimmed.
/// </summary>
static	void GenerateScatterString(StringCache stringCache, int nval, string[] valx)
{
    PointCount pointCount = new PointCount() { Val = (UInt32)nval };
    stringCache.Append(pointCount);

    for (int ii = 0; ii < nval; ii++)
    {
        StringPoint stringPoint = new StringPoint() { Index = (UInt32)ii };

        NumericValue numericValue = new NumericValue();

        numericValue.Text = valx[ii];

        stringPoint.Append(numericValue);

        stringCache.Append(stringPoint);
    }
}

/// <summary>
/// The format code comes first, then the count, then the points. Each value is trimmed of
/// surrounding whitespace, so padded numbers still read as numbers. A null entry throws, because
/// Trim is called on it.
/// </summary>
static	NumberingCache GetNumberingCache(int nval, string[] vals)
{
    FormatCode formatCode = new FormatCode();
    formatCode.Text = "General";

    NumberingCache numberingCache = new NumberingCache();
    numberingCache.Append(formatCode);

    PointCount pointCount = new PointCount() { Val = (UInt32)nval };
    numberingCache.Append(pointCount);

    for (int ii = 0; ii < nval; ii++)
    {
        NumericPoint numericPoint = new NumericPoint() { Index = (UInt32)ii };

        NumericValue numericValue = new NumericValue();
        numericValue.Text = vals[ii].Trim();
        numericPoint.Append(numericValue);
        numberingCache.Append(numericPoint);
    }

    return numberingCache;
}

/// <summary>
/// Works like GetNumberingCache, but adds to a cache the caller supplies. It writes no format code
/// and does not trim the values.
/// </summary>
static	void GenerateScatterNumberString(NumberingCache numberingCache, int nval, string[] vals)
{
    PointCount pointCount = new PointCount() { Val = (UInt32)nval };
    numberingCache.Append(pointCount);

    for (int ii = 0; ii < nval; ii++)
    {
        NumericPoint numericPoint = new NumericPoint() { Index = (UInt32)ii };

        NumericValue numericValue = new NumericValue();

        numericValue.Text = vals[ii];

        numericPoint.Append(numericValue);

        numberingCache.Append(numericPoint);
    }
}

// Sets the package properties for the document.
static	void SetPackageProperties(OpenXmlPackage document)
{
    // Every property gets a fixed value. None of them depends on the document's content.
    document.PackageProperties.Creator = "Report Author";
    document.PackageProperties.Title = "";
    document.PackageProperties.Subject = "";
    document.PackageProperties.Keywords = "";
    document.PackageProperties.Description = "";
    document.PackageProperties.Revision = "1";
    // RoundtripKind keeps the trailing Z, so both timestamps are parsed as UTC.
    document.PackageProperties.Created = XmlConvert.ToDateTime("2025-06-18T15:21:00Z", XmlDateTimeSerializationMode.RoundtripKind);
    document.PackageProperties.Modified = XmlConvert.ToDateTime("2025-06-18T15:23:00Z", XmlDateTimeSerializationMode.RoundtripKind);
    document.PackageProperties.LastModifiedBy = "Report Author";
}
}}
