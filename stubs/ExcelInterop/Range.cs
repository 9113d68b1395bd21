// Stand-in for Excel's interop assemblies (Excel is a host program, not available here):
// workbooks are read through ExcelDataReader. A Range is a rectangle of cells of a sheet
// held in memory; its Value is read as Excel gives it.

using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel;

public interface Range
{
    /// <summary>Range[address] relative to this range's top-left cell, as in Excel.</summary>
    RangeIndexer Range { get; }

    /// <summary>One cell: its value (null when empty). More cells: a 1-based object[rows, columns].</summary>
    object Value { get; set; }

    /// <summary>First row of the range.</summary>
    int Row { get; }

    /// <summary>
    /// Only "*" (any value), searched by rows: the first cell that holds a value, or with
    /// xlPrevious the last one; null when none.
    /// </summary>
    Range Find(object what, object after = null, object lookIn = null, object lookAt = null,
        object searchOrder = null, XlSearchDirection searchDirection = XlSearchDirection.xlNext);
}

/// <summary>What Worksheet.Range and Range.Range give: Range[address] and Range[from, to].</summary>
public sealed class RangeIndexer
{
    private readonly Worksheet sheet;
    private readonly int top;
    private readonly int left;

    internal RangeIndexer(Worksheet sheet, int top, int left)
    {
        this.sheet = sheet;
        this.top = top;
        this.left = left;
    }

    public Range this[object cell1] => this[cell1, null];

    /// <summary>Each argument an address ("A1", "B2:D10", "A:J") or a Range; two give the area spanning both.</summary>
    public Range this[object cell1, object cell2]
    {
        get
        {
            var a = Area(cell1);
            if (cell2 is null or System.Reflection.Missing)
            {
                return a;
            }
            var b = Area(cell2);
            return new CellArea(sheet, Math.Min(a.Top, b.Top), Math.Min(a.Left, b.Left),
                Math.Max(a.Bottom, b.Bottom), Math.Max(a.Right, b.Right));
        }
    }

    private CellArea Area(object cell) => cell switch
    {
        CellArea area => area,
        string address => Parse(address),
        _ => throw CellArea.BadAddress(),
    };

    private CellArea Parse(string address)
    {
        var parts = address.Replace("$", "").Trim().ToUpperInvariant().Split(':');
        if (parts.Length <= 2)
        {
            var (r1, c1) = Part(parts[0]);
            var (r2, c2) = Part(parts[^1]);
            bool whole = parts.Length == 2;
            if (0 < r1 && 0 < c1 && 0 < r2 && 0 < c2)
            {
                return Make(r1 + top - 1, c1 + left - 1, r2 + top - 1, c2 + left - 1);
            }
            if (whole && r1 == 0 && r2 == 0 && 0 < c1 && 0 < c2)
            {
                return Make(1, c1 + left - 1, sheet.MaxRows, c2 + left - 1);
            }
        }
        throw CellArea.BadAddress();
    }

    private CellArea Make(int r1, int c1, int r2, int c2)
    {
        if (sheet.MaxRows < Math.Max(r1, r2) || sheet.MaxColumns < Math.Max(c1, c2))
        {
            throw CellArea.BadAddress();
        }
        return new CellArea(sheet, Math.Min(r1, r2), Math.Min(c1, c2), Math.Max(r1, r2), Math.Max(c1, c2));
    }

    /// <summary>"B12" -> (12, 2), "B" -> (0, 2).</summary>
    private static (int Row, int Column) Part(string part)
    {
        var m = Regex.Match(part, "^([A-Z]{0,3})([0-9]{0,7})$");
        if (!m.Success || part.Length == 0)
        {
            throw CellArea.BadAddress();
        }
        int column = 0;
        foreach (char c in m.Groups[1].Value)
        {
            column = column * 26 + (c - 'A' + 1);
        }
        string digits = m.Groups[2].Value;
        int row = digits.Length == 0 ? 0 : int.Parse(digits);
        if (digits.Length != 0 && row == 0)
        {
            throw CellArea.BadAddress();
        }
        return (row, column);
    }
}

internal sealed class CellArea : Range
{
    internal readonly Worksheet Sheet;
    internal readonly int Top;
    internal readonly int Left;
    internal readonly int Bottom;
    internal readonly int Right;

    internal CellArea(Worksheet sheet, int top, int left, int bottom, int right)
    {
        Sheet = sheet;
        Top = top;
        Left = left;
        Bottom = bottom;
        Right = right;
    }

    /// <summary>Excel's error for an address it cannot take (0x800A03EC).</summary>
    internal static COMException BadAddress() =>
        new COMException("Exception from HRESULT: 0x800A03EC", unchecked((int)0x800A03EC));

    public RangeIndexer Range => new RangeIndexer(Sheet, Top, Left);

    public int Row => Top;

    public object Value
    {
        get
        {
            if (Top == Bottom && Left == Right)
            {
                return Sheet.GetCell(Top, Left);
            }
            var values = (object[,])Array.CreateInstance(typeof(object),
                new[] { Bottom - Top + 1, Right - Left + 1 }, new[] { 1, 1 });
            int lastRow = Math.Min(Bottom, Sheet.UsedRows);
            int lastColumn = Math.Min(Right, Sheet.UsedColumns);
            for (int r = Top; r <= lastRow; r++)
            {
                for (int c = Left; c <= lastColumn; c++)
                {
                    values[r - Top + 1, c - Left + 1] = Sheet.GetCell(r, c);
                }
            }
            return values;
        }
        set => throw new NotSupportedException("Writing cells is not available without Excel.");
    }

    public Range Find(object what, object after = null, object lookIn = null, object lookAt = null,
        object searchOrder = null, XlSearchDirection searchDirection = XlSearchDirection.xlNext)
    {
        if (!"*".Equals(what))
        {
            throw new NotSupportedException("Only \"*\" can be searched without Excel.");
        }
        bool previous = searchDirection == XlSearchDirection.xlPrevious;
        int lastRow = Math.Min(Bottom, Sheet.UsedRows);
        int lastColumn = Math.Min(Right, Sheet.UsedColumns);
        for (int i = 0; i <= lastRow - Top; i++)
        {
            int r = previous ? lastRow - i : Top + i;
            for (int j = 0; j <= lastColumn - Left; j++)
            {
                int c = previous ? lastColumn - j : Left + j;
                if (!string.IsNullOrEmpty(Convert.ToString(Sheet.GetCell(r, c))))
                {
                    return new CellArea(Sheet, r, c, r, c);
                }
            }
        }
        return null;
    }
}
