// Stand-in for Excel's interop assemblies (Excel is a host program, not available here):
// workbooks are read through ExcelDataReader. A Worksheet keeps the cell values of one
// sheet in memory; shapes, page setup and PDF export are not available.

namespace Microsoft.Office.Interop.Excel;

public class Worksheet
{
    private readonly List<object[]> rows;

    internal Worksheet(string name, List<object[]> rows, int maxRows, int maxColumns)
    {
        Name = name;
        this.rows = rows;
        MaxRows = maxRows;
        MaxColumns = maxColumns;
    }

    public string Name { get; set; }

    /// <summary>Sheet size: 65536 x 256 for .xls, 1048576 x 16384 otherwise.</summary>
    internal int MaxRows { get; }

    internal int MaxColumns { get; }

    /// <summary>Rows that ExcelDataReader gave (the used data starts at A1).</summary>
    internal int UsedRows => rows.Count;

    internal int UsedColumns => rows.Count == 0 ? 0 : rows.Max(r => r.Length);

    /// <summary>Range["A1"], Range["B2:D10"], Range["A:J"], Range[from, to].</summary>
    public RangeIndexer Range => new RangeIndexer(this, 1, 1);

    /// <summary>All cells of the sheet.</summary>
    public Range Cells => new CellArea(this, 1, 1, MaxRows, MaxColumns);

    public void Activate()
    {
    }

    public void Select(object replace = null)
    {
    }

    /// <summary>1-based; null outside the used data.</summary>
    internal object GetCell(int row, int column)
    {
        if (row < 1 || rows.Count < row) { return null; }
        var cells = rows[row - 1];
        return (column < 1 || cells.Length < column) ? null : cells[column - 1];
    }

    public Shapes Shapes =>
        throw new NotSupportedException("Shapes are not available without Excel.");

    public PageSetup PageSetup =>
        throw new NotSupportedException("Page setup is not available without Excel.");

    public void ExportAsFixedFormat(XlFixedFormatType type, object fileName, object quality,
        object includeDocProperties, object ignorePrintAreas, object from, object to,
        object openAfterPublish, object fixedFormatExtClassPtr) =>
        throw new NotSupportedException("PDF export is not available without Excel.");
}

/// <summary>Never handed out by the stand-in (Worksheet.Shapes throws).</summary>
public class Shapes
{
    internal Shapes()
    {
    }

    public int Count => 0;

    public Shape Item(object index) =>
        throw new NotSupportedException("Shapes are not available without Excel.");

    public Shape AddPicture(string fileName, Microsoft.Office.Core.MsoTriState linkToFile,
        Microsoft.Office.Core.MsoTriState saveWithDocument, float left, float top, float width, float height) =>
        throw new NotSupportedException("Pictures are not available without Excel.");
}

/// <summary>Never handed out by the stand-in.</summary>
public class Shape
{
    internal Shape()
    {
    }

    public string Name { get; set; }

    public string AlternativeText { get; set; }

    public object DrawingObject { get; set; }
}

/// <summary>Never handed out by the stand-in (Worksheet.PageSetup throws).</summary>
public class PageSetup
{
    internal PageSetup()
    {
    }

    public object Zoom { get; set; }

    public object FitToPagesWide { get; set; }

    public object FitToPagesTall { get; set; }
}
