// Stand-in for Excel's interop assemblies (Excel is a host program, not available here):
// workbooks are read through ExcelDataReader. A Range is a rectangle of cells of a sheet
// held in memory; its Value is read as Excel gives it.

using System.Runtime.InteropServices;
using System.Text;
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
    /// The first cell (after the range's top-left cell, going round) whose value matches
    /// <paramref name="what"/> (wildcards * and ?, case-insensitive); null when none.
    /// Only values are searched.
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

    /// <summary>Each argument an address ("A1", "B2:D10", "A:J", "1:3") or a Range; two give the area spanning both.</summary>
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
            if (whole && c1 == 0 && c2 == 0 && 0 < r1 && 0 < r2)
            {
                return Make(r1 + top - 1, 1, r2 + top - 1, sheet.MaxColumns);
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

    /// <summary>"B12" -> (12, 2), "B" -> (0, 2), "12" -> (12, 0).</summary>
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
        set
        {
            // Only in memory: the stand-in never saves.
            if (value is Array { Rank: 2 } array)
            {
                int rows = Math.Min(array.GetLength(0), Bottom - Top + 1);
                int columns = Math.Min(array.GetLength(1), Right - Left + 1);
                for (int i = 0; i < rows; i++)
                {
                    for (int j = 0; j < columns; j++)
                    {
                        Sheet.SetCell(Top + i, Left + j,
                            array.GetValue(array.GetLowerBound(0) + i, array.GetLowerBound(1) + j));
                    }
                }
                return;
            }
            for (int r = Top; r <= Bottom; r++)
            {
                for (int c = Left; c <= Right; c++)
                {
                    Sheet.SetCell(r, c, value);
                }
            }
        }
    }

    public Range Find(object what, object after = null, object lookIn = null, object lookAt = null,
        object searchOrder = null, XlSearchDirection searchDirection = XlSearchDirection.xlNext)
    {
        var pattern = Wildcard(Convert.ToString(what) ?? "", Equals(lookAt, XlLookAt.xlWhole));
        bool byColumns = Equals(searchOrder, XlSearchOrder.xlByColumns);
        bool next = searchDirection != XlSearchDirection.xlPrevious;
        // Position of a cell in the search order.
        long Key(int r, int c) => byColumns ? (long)c * 2_000_000 + r : (long)r * 20_000 + c;

        var start = after as CellArea ?? this;
        long startKey = Key(start.Top, start.Left);
        long? wrapped = null;
        long? found = null;
        (int, int) wrappedCell = default;
        (int, int) foundCell = default;
        int lastRow = Math.Min(Bottom, Sheet.UsedRows);
        int lastColumn = Math.Min(Right, Sheet.UsedColumns);
        for (int r = Top; r <= lastRow; r++)
        {
            for (int c = Left; c <= lastColumn; c++)
            {
                object value = Sheet.GetCell(r, c);
                string text = value is bool b ? (b ? "TRUE" : "FALSE") : Convert.ToString(value);
                if (string.IsNullOrEmpty(text) || !pattern.IsMatch(text))
                {
                    continue;
                }
                long key = Key(r, c);
                // The first match after the start cell, else (going round) the first in order.
                if (wrapped == null || (next ? key < wrapped : wrapped < key))
                {
                    wrapped = key;
                    wrappedCell = (r, c);
                }
                if ((next ? startKey < key : key < startKey) &&
                    (found == null || (next ? key < found : found < key)))
                {
                    found = key;
                    foundCell = (r, c);
                }
            }
        }
        if (wrapped == null)
        {
            return null;
        }
        var (row, column) = found != null ? foundCell : wrappedCell;
        return new CellArea(Sheet, row, column, row, column);
    }

    /// <summary>Excel's wildcards: * any text, ? one character, ~ takes the next one as it is.</summary>
    private static Regex Wildcard(string what, bool whole)
    {
        var sb = new StringBuilder();
        for (int i = 0; i < what.Length; i++)
        {
            char ch = what[i];
            if (ch == '~' && i + 1 < what.Length)
            {
                sb.Append(Regex.Escape(what[++i].ToString()));
            }
            else
            {
                sb.Append(ch switch { '*' => ".*", '?' => ".", _ => Regex.Escape(ch.ToString()) });
            }
        }
        string body = whole ? "^(?:" + sb + ")$" : sb.ToString();
        return new Regex(body, RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
    }
}
