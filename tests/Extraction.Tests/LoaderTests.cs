/*
 * Tests CsvLoad and ExcelLoad header reading on files written to a temporary directory. They check
 * the returned message against the Resources error strings, with an empty string meaning success.
 * They also cover TextCode encoding detection and the range addresses built by
 * ExcelLoad.ColumCheck.
 */
using System.Text;
using ClosedXML.Excel;
using Xunit;
using Extraction;
using Res = Extraction.Properties.Resources;

namespace Extraction.Tests
{
	/// <summary>
	/// ヘッダー読み込み (CSV・Excel) と範囲・文字コードの確認
	/// </summary>
	public class LoaderTests : IDisposable
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so every test gets its own directory, and
		/// Dispose deletes it with its contents.
		/// </summary>
		private readonly string _dir = Directory.CreateTempSubdirectory("extraction").FullName;

		public LoaderTests()
		{
			// Code pages 932 and 51932, used in TextCodes, are not available in .NET without this
			// provider.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		private static SheetData Area(string min, string max, int head = 1, string name = "Sheet1")
		{
			// Data rows start on the row below the header and run to row 100.
			return new SheetData { Name = name, MinColum = min, MaxColum = max, HeadLine = head, MinLine = head + 1, MaxLine = 100 };
		}

		private string Csv(string text)
		{
			string file = Path.Combine(_dir, "data.csv");
			// UTF-8 without a byte order mark, so the file starts directly with the text.
			File.WriteAllText(file, text, new UTF8Encoding(false));
			return file;
		}

		private string Xlsx()
		{
			// Headers are in C1:E1 and data only in rows 2 and 3. D2 is numeric, so it reads back
			// as the double 12.0.
			string file = Path.Combine(_dir, "data.xlsx");
			using var book = new XLWorkbook();
			var sheet = book.AddWorksheet("List");
			sheet.Cell("C1").Value = "品番";
			sheet.Cell("D1").Value = "数量";
			sheet.Cell("E1").Value = "備考";
			sheet.Cell("C2").Value = "A-1";
			sheet.Cell("D2").Value = 12;
			sheet.Cell("C3").Value = "B-2";
			book.SaveAs(file);
			return file;
		}

		[Fact]
		public void CsvHeadersOfAnAreaNotStartingAtA()
		{
			var list = new List<HeadData>();
			// Area B to C takes the second and third fields of the header line, leaving out "no"
			// in column A.
			string err = new CsvLoad().GetHeadData(list, Csv("no,名前,数量,備考\r\n1,りんご,3,\r\n"), Area("B", "C"));
			Assert.Equal(string.Empty, err);
			Assert.Equal(new[] { "名前", "数量" }, list.Select(h => h.Content));
		}

		[Fact]
		public void CsvErrors()
		{
			string file = Csv("a,b\r\n1,2\r\n");
			// 行の列数を超える範囲、逆順の列、ファイルの終わりを越えるヘッダー行
			Assert.Equal(Res.E_AREA, new CsvLoad().GetHeadData(new List<HeadData>(), file, Area("C", "D")));
			Assert.Equal(Res.E_AREA, new CsvLoad().GetHeadData(new List<HeadData>(), file, Area("B", "A")));
			Assert.Equal(Res.E_EMPTY, new CsvLoad().GetHeadData(new List<HeadData>(), file, Area("A", "B", 3)));
		}

		[Fact]
		public void ExcelHeadersOfAnAreaNotStartingAtA()
		{
			var list = new List<HeadData>();
			string err = new ExcelLoad().GetHeadData(list, Xlsx(), Area("C", "E", name: "List"));
			Assert.Equal(string.Empty, err);
			Assert.Equal(new[] { "品番", "数量", "備考" }, list.Select(h => h.Content));

			// 1列だけの範囲
			list.Clear();
			// A one-column area still yields a single header.
			Assert.Equal(string.Empty, new ExcelLoad().GetHeadData(list, Path.Combine(_dir, "data.xlsx"), Area("D", "D", name: "List")));
			Assert.Equal(new[] { "数量" }, list.Select(h => h.Content));

			// テキストファイルはファイル名のシート 1 枚として開く
			list.Clear();
			File.WriteAllText(Path.Combine(_dir, "log.txt"), "x,y,z\r\n1,2,3\r\n");
			// A .txt file is read as CSV into one sheet named after the file without its
			// extension, so the area names sheet "log".
			Assert.Equal(string.Empty, new ExcelLoad().GetHeadData(list, Path.Combine(_dir, "log.txt"), Area("B", "C", name: "log")));
			Assert.Equal(new[] { "y", "z" }, list.Select(h => h.Content));

			// 1セルの範囲も 1 行 1 列の配列で返す
			using var xl = new ExcelFile();
			Assert.True(xl.Open(Path.Combine(_dir, "data.xlsx"), true) && xl.Sheets("List"));
			// With a single address, ReadRange still returns a 1-based array, so the one cell is
			// at [1, 1].
			Assert.Equal("品番", xl.ReadRange("C1")[1, 1]);
			// Numbers come back as double.
			Assert.Equal(12.0, xl.ReadRange("D2", "D2")[1, 1]);
		}

		[Fact]
		public void ExcelErrors()
		{
			string file = Xlsx();
			Assert.Equal(string.Format(Res.E_SHEET, "Sheet9"), new ExcelLoad().GetHeadData(new List<HeadData>(), file, Area("C", "E", name: "Sheet9")));
			Assert.Equal(Res.E_EMPTY, new ExcelLoad().GetHeadData(new List<HeadData>(), file, Area("C", "E", 3, "List")));
			Assert.Equal(Res.E_AREA, new ExcelLoad().GetHeadData(new List<HeadData>(), file, Area("E", "C", name: "List")));
			// The text content in a file with the .xlsx extension is opened as a workbook, fails
			// to read, and gives E_BOOK.
			File.WriteAllText(Path.Combine(_dir, "bad.xlsx"), "a,b");
			Assert.Equal(Res.E_BOOK, new ExcelLoad().GetHeadData(new List<HeadData>(), Path.Combine(_dir, "bad.xlsx"), Area("A", "B")));
		}

		[Fact]
		public void TextCodes()
		{
			const string text = "品番,数量\r\n";
			Assert.Equal(932, TextCode.GetCode(Encoding.GetEncoding(932).GetBytes(text))!.CodePage);
			Assert.Equal(51932, TextCode.GetCode(Encoding.GetEncoding(51932).GetBytes(text))!.CodePage);
			Assert.Equal(Encoding.UTF8.CodePage, TextCode.GetCode(Encoding.UTF8.GetBytes(text))!.CodePage);
			Assert.Equal(Encoding.Unicode.CodePage, TextCode.GetCode(Encoding.Unicode.GetBytes(text))!.CodePage);
			Assert.Equal(Encoding.ASCII.CodePage, TextCode.GetCode(Encoding.ASCII.GetBytes("no,qty\r\n"))!.CodePage);
			// These three bytes match no encoding, so the result is null.
			Assert.Null(TextCode.GetCode(new byte[] { 0x01, 0x02, 0xFF }));
		}

		[Fact]
		public void ColumCheckRanges()
		{
			// Without row arguments the range covers row 1 only.
			Assert.Equal("A1:J1", ExcelLoad.ColumCheck("A", "J"));
			// 1列は右に1列広げて読む
			Assert.Equal("B2:C5", ExcelLoad.ColumCheck("B", "B", 2, 5));
			// Reversed columns, lowercase letters and a first row past the last row each give an
			// empty string.
			Assert.Equal(string.Empty, ExcelLoad.ColumCheck("C", "A"));
			Assert.Equal(string.Empty, ExcelLoad.ColumCheck("a", "c"));
			Assert.Equal(string.Empty, ExcelLoad.ColumCheck("A", "C", 5, 4));
		}
	}
}
