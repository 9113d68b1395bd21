// Stand-in for Excel's interop assemblies (Excel is a host program, not available here):
// workbooks are read through ExcelDataReader. Application, Workbooks, Workbook and Sheets
// are plain classes (no COM); Workbooks.Open reads every sheet of the file into memory.

using System.Runtime.InteropServices;
using System.Text;
using ExcelDataReader;

namespace Microsoft.Office.Interop.Excel;

public class Application
{
    public Application()
    {
        Workbooks = new Workbooks();
    }

    public Workbooks Workbooks { get; }

    public bool DisplayAlerts { get; set; } = true;

    public bool Visible { get; set; }

    /// <summary>Closes every workbook and lets go of its data.</summary>
    public void Quit()
    {
        Workbooks.CloseAll();
    }

    /// <summary>Not available in the stand-in.</summary>
    public Range Intersect(Range arg1, Range arg2) =>
        throw new NotSupportedException("Intersect is not available without Excel.");
}

public class Workbooks
{
    private readonly List<Workbook> books = new();

    internal Workbooks()
    {
    }

    public int Count => books.Count;

    /// <summary>
    /// Reads the whole workbook (all sheets) with ExcelDataReader. Only the file name is
    /// used; the other arguments are accepted as Excel takes them and ignored.
    /// Throws when the file is missing or is not a workbook.
    /// </summary>
    public Workbook Open(string fileName, object updateLinks = null, object readOnly = null,
        object format = null, object password = null, object writeResPassword = null,
        object ignoreReadOnlyRecommended = null, object origin = null, object delimiter = null,
        object editable = null, object notify = null, object converter = null,
        object addToMru = null, object local = null, object corruptLoad = null)
    {
        var book = new Workbook(this, fileName);
        books.Add(book);
        return book;
    }

    internal void Remove(Workbook book) => books.Remove(book);

    internal void CloseAll()
    {
        foreach (var book in books.ToArray())
        {
            book.Close();
        }
    }
}

public class Workbook
{
    private Workbooks owner;

    internal Workbook(Workbooks owner, string fileName)
    {
        this.owner = owner;
        string fullName = Path.GetFullPath(fileName);
        Name = Path.GetFileName(fullName);

        // Excel's older formats (and ExcelDataReader's defaults) need the code page encodings.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        string extension = Path.GetExtension(fullName).ToLowerInvariant();
        bool biff = extension == ".xls";
        // Other files are opened as text, as Excel does: one sheet named after the file.
        bool text = extension is not (".xls" or ".xlsx" or ".xlsm" or ".xlsb");
        int maxRows = biff ? 65536 : 1048576;
        int maxColumns = biff ? 256 : 16384;

        var list = new List<Worksheet>();
        using (var stream = File.Open(fullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (var reader = text ? ExcelReaderFactory.CreateCsvReader(stream) : ExcelReaderFactory.CreateReader(stream))
        {
            do
            {
                var rows = new List<object[]>();
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                    {
                        row[i] = ToExcelValue(reader.GetValue(i), reader.GetCellError(i));
                    }
                    rows.Add(row);
                }
                list.Add(new Worksheet(text ? Path.GetFileNameWithoutExtension(fullName) : reader.Name, rows, maxRows, maxColumns));
            }
            while (reader.NextResult());
        }
        Sheets = new Sheets(list);
    }

    /// <summary>
    /// The value as Excel's Range.Value gives it: numbers as double, dates as DateTime,
    /// texts as string, booleans as bool, error cells as Excel's error code (an int).
    /// </summary>
    private static object ToExcelValue(object value, ExcelDataReader.CellError? error)
    {
        if (error.HasValue)
        {
            // CVErr: 0x800A0000 + xlErr code (2000 + the file's error number).
            return unchecked((int)0x800A0000) + 2000 + (int)error.Value;
        }
        return value switch
        {
            null or string or bool or double or DateTime => value,
            TimeSpan span => span.TotalDays,
            IConvertible number => Convert.ToDouble(number),
            _ => value,
        };
    }

    public string Name { get; }

    public Sheets Sheets { get; private set; }

    public Sheets Worksheets => Sheets;

    public bool CheckCompatibility { get; set; }

    /// <summary>Lets go of the data (nothing is ever saved).</summary>
    public void Close(object saveChanges = null, object fileName = null, object routeWorkbook = null)
    {
        Sheets = new Sheets(new List<Worksheet>());
        owner?.Remove(this);
        owner = null;
    }

    public void Save() =>
        throw new NotSupportedException("Saving is not available without Excel.");

    public void SaveAs(object fileName, object fileFormat, object password, object writeResPassword,
        object readOnlyRecommended, object createBackup, XlSaveAsAccessMode accessMode,
        object conflictResolution, object addToMru, object textCodepage, object textVisualLayout,
        object local) =>
        throw new NotSupportedException("Saving is not available without Excel.");

    public void ExportAsFixedFormat(XlFixedFormatType type, object fileName, object quality,
        object includeDocProperties, object ignorePrintAreas, object from, object to,
        object openAfterPublish, object fixedFormatExtClassPtr) =>
        throw new NotSupportedException("PDF export is not available without Excel.");
}

public class Sheets
{
    private readonly List<Worksheet> list;

    internal Sheets(List<Worksheet> list)
    {
        this.list = list;
    }

    public int Count => list.Count;

    /// <summary>A sheet by its 1-based position or by its name (case-insensitive, as in Excel).</summary>
    public Worksheet this[object index]
    {
        get
        {
            Worksheet found = index switch
            {
                string name => list.Find(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)),
                int or short or long or double => Nth(Convert.ToInt32(index)),
                _ => null,
            };
            // DISP_E_BADINDEX, as Excel reports an unknown sheet.
            return found ?? throw new COMException("Invalid index.", unchecked((int)0x8002000B));
        }
    }

    private Worksheet Nth(int position) =>
        (1 <= position && position <= list.Count) ? list[position - 1] : null;

    public Worksheet Add(object before = null, object after = null, object count = null, object type = null) =>
        throw new NotSupportedException("Adding sheets is not available without Excel.");
}
