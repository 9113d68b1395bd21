/*
 * Reads a text file into a shared list of lines and extracts a column range from it, either the
 * header row as HeadData entries or a block of rows into MainWindow.vListData for display. Load
 * detects the encoding with TextCode, decodes the bytes and splits them into lines; both public
 * methods call it first and stop with its error text if there is one. Results are strings: empty
 * means success, anything else is an error message. Because the list is static, all instances
 * share it and each Load replaces the previous file's lines.
 */
using System.IO;
using System.Text;

namespace Extraction
{
    /// <summary>
    /// CSV入出力
    /// </summary>
    public class CsvLoad
    {
        /// <summary>
        /// Shared by every instance and exposed through CsvList; it holds the lines of whichever
        /// file was loaded last.
        /// </summary>
        private static readonly List<string> _csvList;

        /// <summary>
        /// CSVリスト
        /// </summary>
        public static List<string> CsvList
        {
            get { return _csvList; }
        }
        
        /// <summary>
        /// 静的コンストラクタ
        /// </summary>
        static CsvLoad()
        {
            // Registering the code-pages provider lets Encoding.GetEncoding return the Japanese
            // code pages that TextCode may choose (932, 50220, 51932), which .NET does not include
            // by default.
            _csvList = new List<string>();

            // 文字化け予防
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// CSVファイル読み込み
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private string Load(string file)
        {
            try
            {
                // 初期化
                _csvList.Clear();

                // ファイル読み込み
                byte[] bytes = File.ReadAllBytes(file);
                // If GetCode returns null (binary-looking data or no single winning candidate),
                // the dereference throws and the catch below turns that into the returned message.
                string str = TextCode.GetCode(bytes)!.GetString(bytes);
                // Splitting on '\n' alone leaves a trailing '\r' on CRLF lines, which the callers
                // remove with TrimEnd. Empty entries are dropped, so a bare-LF blank line is not
                // counted, while a CRLF blank line survives as "\r" and is counted.
                _csvList.AddRange(str.Split('\n', StringSplitOptions.RemoveEmptyEntries));

            }
            catch (Exception e)
            {
                return e.Message;
            }
            return string.Empty;
        }

        /// <summary>
        /// カラムヘッド用情報を取得
        /// </summary>
        /// <param name="list"></param>
        /// <param name="file"></param>
        /// <param name="sheet"></param>
        /// <returns></returns>
        public string GetHeadData(List<HeadData> list, string file, SheetData sheet)
        {
            string err = Load(file);
            if (!String.IsNullOrEmpty(err))
            {
                return err;
            }

            int cnt = 0;
            foreach (string str in _csvList)
            {
                cnt++;
                // cnt is the 1-based position in the filtered list; only the first matching line
                // is processed and the method returns from inside the loop.
                if (cnt == sheet.HeadLine)
                {
                    // Fields are split at each comma; quotes get no special treatment.
                    string[] strArray = str.TrimEnd().Split(',');

                    long minColum = ExcelUtil.FromBase26(sheet.MinColum);
                    long maxColum = ExcelUtil.FromBase26(sheet.MaxColum);

                    // エラーチェック
                    if (string.IsNullOrEmpty(ExcelLoad.ColumCheck(sheet.MinColum, sheet.MaxColum, sheet.HeadLine, sheet.HeadLine))
                     || strArray.Length < minColum)
                    {
                        // The area error is returned when ColumCheck yields an empty string or the
                        // header row has fewer fields than minColum.
                        return Properties.Resources.E_AREA;
                    }
                    // The range is inclusive: minColum 3 and maxColum 130 give 128 columns and
                    // pass, while 3 to 131 gives 129 and fails.
                    if ((maxColum - minColum + 1) > 128)
                    {
                        return Properties.Resources.E_COLUM;
                    }

                    // カラム名とリストに設定
                    long col = 1;
                    // col counts fields from 1; each field inside the range becomes a header with
                    // a fixed width of 100, so a row shorter than maxColum yields fewer headers.
                    foreach (string s in strArray)
                    {
                        if (minColum <= col && col <= maxColum)
                        {
                            HeadData head = new()
                            { Content = s, Width = 100 };
                            list.Add(head);
                        }
                        col++;
                    }

                    return String.Empty;
                }
            }

            // Reached when the file has fewer non-empty lines than HeadLine.
            return Properties.Resources.E_EMPTY;
        }

        /// <summary>
        /// CSVから情報を取得
        /// </summary>
        /// <param name="file"></param>
        /// <param name="sheet"></param>
        /// <returns></returns>
        public string GetExcelData(string file, SheetData sheet)
        {
            string err = Load(file);
            if (!String.IsNullOrEmpty(err))
            {
                return err;
            }

            // リストクリア
            MainWindow.vListData.Clear();

            long minColum = ExcelUtil.FromBase26(sheet.MinColum);
            long maxColum = ExcelUtil.FromBase26(sheet.MaxColum);
            // size sets the slot count of every row object, however many fields a given row
            // actually has.
            int size = (int)(maxColum - minColum + 1);

            int cnt = 0;
            foreach (string str in _csvList)
            {
                cnt++;
                // MinLine and MaxLine are inclusive and counted the same way as HeadLine; rows
                // outside them are skipped but still advance cnt.
                if (sheet.MinLine <= cnt && cnt <= sheet.MaxLine)
                {
                    string[] strArray = str.TrimEnd().Split(',');

                    long col = 1;
                    int i = 0;
                    ColumData cols = new(size);
                    // i fills cols.DIM from slot 0 in field order; a row with fewer fields than
                    // maxColum fills only the leading slots, and i cannot exceed size because only
                    // in-range fields advance it.
                    foreach (string s in strArray)
                    {
                        if (minColum <= col && col <= maxColum)
                        {
                            cols.DIM[i] = s;
                            i++;
                        }
                        col++;
                    }

                    // DataGridへの表示
                    MainWindow.vListData.Add(cols);
                }
            }

            return String.Empty;
        }
    }
}
