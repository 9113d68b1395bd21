/*
 * Reads a worksheet range from an Excel workbook into grid row objects: GetHeadData collects the
 * header row's cells as HeadData entries, and GetExcelData fills the shared MainWindow.vListData
 * list with one ColumData per row. Both open the book through ExcelFile, select the sheet, build
 * the cell range with ColumCheck, read it as a two-dimensional array indexed from 1, and dispose
 * the file in finally. Errors come back as the exception message, and an empty string means
 * success. ColumCheck widens a single-column range by one column, and both readers drop that extra
 * column by comparing each position with the sheet's last column.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Extraction
{
    /// <summary>
    /// WPF-Grid用
    /// </summary>
    public class ExcelLoad
    {

        public ExcelLoad()
        {
        }

        /// <summary>
        /// Appends to the caller's list rather than replacing it. The range spans only the HeadLine
        /// row, so items[1, col] is that row's cell. The sheet must report more used rows than
        /// HeadLine, and a read wider than 128 columns is rejected.
        /// </summary>
        public string GetHeadData(List<HeadData> list, string file, SheetData sheet)
        {
            var xl = new ExcelFile();
            try
            {
                if (!xl.Open(file, true)) throw new Exception(Properties.Resources.E_BOOK);

                if (!xl.Sheets(sheet.Name)) throw new Exception(string.Format(Properties.Resources.E_SHEET, sheet.Name));

		        var maxRow = xl.GetMaxRow(sheet.MinColum + ":" + sheet.MaxColum);
                if ( maxRow <= sheet.HeadLine ) throw new Exception(Properties.Resources.E_EMPTY);

                var colum = ExcelLoad.ColumCheck(sheet.MinColum, sheet.MaxColum, sheet.HeadLine, sheet.HeadLine);
                if (string.IsNullOrEmpty(colum)) throw new Exception(Properties.Resources.E_AREA);

                var items = xl.ReadRange(colum);
                var ColumSize = items.GetLength(1);
                if (128 < ColumSize) throw new Exception(Properties.Resources.E_COLUM);

                var col1 = ExcelUtil.FromBase26(sheet.MinColum);
                var col2 = ExcelUtil.FromBase26(sheet.MaxColum);
                for (int col = 1; col <= ColumSize; col++)
                {
                    // Keeps only positions inside MinColum..MaxColum. Example: MinColum C and
                    // MaxColum C give range C:D and ColumSize 2; col 1 gives 3 <= 3 and is kept,
                    // col 2 gives 4 <= 3 and is dropped.
                    if (col1 + col - 1 <= col2)
                    {
                        var data = new HeadData()
                        {
                            Content = items[1, col]?.ToString(),
                            Width = 100,
                        };
                        list.Add(data);
                    }
                }

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            finally
            {
                xl.Dispose();
            }
            return string.Empty;
        }

        /// <summary>
        /// 範囲の組み立てとチェック
        /// </summary>
        /// <param name="minColum">開始列</param>
        /// <param name="maxColum">終了列</param>
        /// <param name="minLine">開始行</param>
        /// <param name="maxLine">終了行</param>
        /// <returns>セル名の領域</returns>
        public static string ColumCheck(string minColum, string maxColum, int minLine = 1, int maxLine = 1)
        {

            // Only uppercase A–Z letters are accepted, so lowercase input yields an empty string,
            // which callers report as an area error.
            if (!Regex.IsMatch(minColum, @"^[A-Z]*$")) return string.Empty;
            if (!Regex.IsMatch(maxColum, @"^[A-Z]*$")) return string.Empty;

            // Rejects an end column left of the start or an end row above the start row.
            if (ExcelUtil.FromBase26(maxColum) < ExcelUtil.FromBase26(minColum)) return string.Empty;
            if (maxLine < minLine) return string.Empty;

            string ret;
            if (minColum == maxColum)
            {
                // With the same start and end column, the end is moved one column right: C, C, 2,
                // 5 gives "C2:D5". Callers drop the added column again.
                var max = ExcelUtil.ToBase26(ExcelUtil.FromBase26(maxColum) + 1L);
                ret = $"{minColum}{minLine}:{max}{maxLine}";
            }
            else
            {
                ret = $"{minColum}{minLine}:{maxColum}{maxLine}";
            }

            return ret;
        }

        public string GetExcelData(string file, SheetData sheet)
        {
            // The shared list is cleared first, so after a failure it holds only the rows added
            // before the error.
            MainWindow.vListData.Clear();
            var xl = new ExcelFile();
            try
            {
                if (!xl.Open(file, true)) throw new Exception(Properties.Resources.E_BOOK);

                if (!xl.Sheets(sheet.Name)) throw new Exception(string.Format(Properties.Resources.E_SHEET, sheet.Name));

                int maxLine = xl.GetMaxRow(sheet.MinColum);
                if (maxLine < sheet.MinLine ) throw new Exception(Properties.Resources.E_EMPTY);
                // Clamps the read to sheet.MaxLine. Example: 500 used rows with MaxLine 200 reads
                // rows MinLine through 200.
                if (sheet.MaxLine < maxLine ) maxLine = sheet.MaxLine;

                var colum = ColumCheck(sheet.MinColum, sheet.MaxColum, sheet.MinLine, maxLine);
                if (string.IsNullOrEmpty(colum)) throw new Exception(Properties.Resources.E_AREA);

		        var col1 = ExcelUtil.FromBase26(sheet.MinColum);
                var col2 = ExcelUtil.FromBase26(sheet.MaxColum);
                var items = xl.ReadRange(colum);
		        var RowSize = items.GetLength(0);
                for (int row = 1; row <= RowSize; row++)
                {
                    var ColumSize = items.GetLength(1);
                    // DIM is sized to the full read width, so in the widened single-column case
                    // its trailing slot stays null.
                    var data = new ColumData(ColumSize);
                    int index = 0;
                    for (int col = 1; col <= ColumSize; col++)
                    {
                        if (col1 + col - 1 <= col2)
                        {
                            data.DIM[index] = items[row, col]?.ToString();
                            index++;
                        }
                    }
                    MainWindow.vListData.Add(data);
                }

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            finally
            {
                xl.Dispose();
            }
            return string.Empty;
        }
    }

    public class HeadData
    {
        public int Width;
        public string Content;
    }

    public class ColumData
    {
        public string[] DIM { get; set; }

        public ColumData(int size)
        {
            DIM = new string[size];
        }

        public static int gridType => 2;
    }
}
