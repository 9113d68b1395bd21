/*
 * Runs one hidden Excel instance through COM interop to open, edit, print to PDF and save
 * workbooks. The constructor starts the Excel application and keeps its Workbooks collection. Open
 * holds one workbook at a time, and Sheets or Add pick the worksheet that the cell, page-setup,
 * PDF, checkbox and picture methods act on, so a sheet must be chosen before those calls. Many
 * methods catch every exception and report failure as false or 0 instead of throwing. Dispose, or
 * the finalizer, closes the workbook, releases the COM references and quits Excel.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Application = Microsoft.Office.Interop.Excel.Application;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace Extraction
{
    public class ExcelFile : IDisposable
    {
        /// <summary>
        /// Created once in Initialize and kept until Dispose; _workbooks is the collection that
        /// Open and GetBooksCount use, while _workbook is replaced on each Open.
        /// </summary>
        private Application _application;
        private Workbooks _workbooks;
        private Workbook _workbook;
        /// <summary>
        /// Stays null until Sheets or Add assigns it; WriteCell, ReadCell, PDFParam, SheetPDF,
        /// CheckBox and the picture methods all read it.
        /// </summary>
        private Worksheet _worksheet;
        /// <summary>
        /// Set true only after Workbooks.Open succeeds and back to false only after a successful
        /// Close; Open and Close branch on it.
        /// </summary>
        private bool isOpen;

        ~ExcelFile()
        {
            // Dispose(bool) does not look at its flag, so a finalizer run also closes the workbook
            // and quits Excel.
            Dispose(false);
        }
        public ExcelFile()
        {
            // The bool from Initialize is dropped; if Excel cannot start, _application and
            // _workbooks stay null and later calls that use them fail.
            Initialize();
        }
        public void Dispose()
        {
            Dispose(true);
            // Cleanup has already run, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }
        public bool Initialize()
        {
            // Any failure to start Excel is swallowed and reported as false.
            try
            {
                _application = new Application();
                _workbooks = _application.Workbooks;
                return true;
            }
            catch
            {
            }
            return false;
        }
        #region Dispose
        private bool disposedValue;
        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes a second Dispose call do nothing.
            if (!this.disposedValue)
            {
                if (_workbook != null)
                {
                    // The workbook is closed without saving before its reference is released, and
                    // the Workbooks collection is released before Quit so that no reference is
                    // left behind to keep the Excel process running.
                    this.Close();
                    this.ReleaseObj(ref _workbook);
                }
                this.ReleaseObj(ref _workbooks);
                if (_application != null)
                {
                    _application.Quit();
                    this.ReleaseObj(ref _application);
                }
                disposedValue = true;
            }

        }
        private void ReleaseObj<T>(ref T obj)
        {
            // Objects that are null or not COM objects are left as they are. FinalReleaseComObject
            // drops every runtime-callable-wrapper reference at once, and the ref parameter lets
            // the caller's field be reset to default so a later release skips it.
            if (obj != null && Marshal.IsComObject(obj))
            {
                Marshal.FinalReleaseComObject(obj);
                obj = default;
            }
        }
        #endregion
        #region スプレッドシート
        /// <summary>
        /// スプレッドシートを開く
        /// </summary>
        /// <param name="fileName">スプレッドシートファイル</param>
        /// <param name="readOnly">読み取り専用で開くかどうか</param>
        /// <returns></returns>
        public bool Open(string fileName, bool readOnly)
        {
            // Only one workbook is held: any open one is closed without saving and released first.
            // If the new Open then fails, the old workbook is already gone.
            if (isOpen)
            {
                this.Close();
                this.ReleaseObj(ref _workbook);
            }
            try
            {
                // Turning off alerts and visibility keeps Excel from showing prompts or windows
                // while the workbook is opened.
                _application.DisplayAlerts = false;
                _application.Visible = false;
                // readOnly is passed as the third argument, ReadOnly, of Workbooks.Open; every
                // other option keeps Excel's default.
                _workbook = _workbooks.Open(fileName, Type.Missing,
                    readOnly, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing);
                isOpen = true;
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// スプレッドシートを保存
        /// </summary>
        /// <returns></returns>
        public bool Save()
        {
            try
            {
                // Disabling CheckCompatibility stops the compatibility checker from stopping the
                // save.
                _workbook.CheckCompatibility = false;
                _workbook.Save();
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// スプレッドシートを別名で保存
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool SaveAs(string fileName)
        {
            try
            {
                _workbook.CheckCompatibility = false;
                // xlNoChange keeps the workbook's current access mode; format and the other
                // options keep Excel's defaults.
                _workbook.SaveAs(fileName, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            }
            catch
            {
                return false;
            }
            return true;
        }
        public bool BookPDF(string infile, string outFile)
        {
            // BookPDF goes through Open, so any current workbook is closed first, and the
            // read-only workbook stays open after the export.
            if (Open(infile, true) == false) { return false; }

            try
            {
                // Exports the whole workbook at standard quality with document properties. Print
                // areas are honoured because IgnorePrintAreas is false, all pages are written
                // because From and To are missing, and the PDF is not opened afterwards.
                _workbook.ExportAsFixedFormat(
                    XlFixedFormatType.xlTypePDF,
                    outFile, XlFixedFormatQuality.xlQualityStandard,
                    true, false, Type.Missing, Type.Missing, false, Type.Missing);
            }
            catch
            {
                return false;
            }
            return true;
        }
        public bool SheetPDF(string outFile)
        {
            // Only isOpen is checked; the page setup from PDFParam applies to the export of
            // _worksheet.
            if (isOpen == false) { return false; }
            try
            {
                _worksheet.ExportAsFixedFormat(XlFixedFormatType.xlTypePDF,
                    outFile, XlFixedFormatQuality.xlQualityStandard,
                    true, false, Type.Missing, Type.Missing, false, Type.Missing);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// スプレッドシートを閉じる
        /// </summary>
        /// <param name="saveChanges">変更を保存するかどうか</param>
        public void Close(bool saveChanges = false)
        {
            // Calling Close with nothing open returns at once, and by default changes are
            // discarded.
            if (!isOpen) { return; }
            try
            {
                // Only the workbook is closed; its COM reference is released later by Open or
                // Dispose. If Close throws, isOpen stays true.
                _workbook.Close(saveChanges, Type.Missing,
                    Type.Missing);
                isOpen = false;
            }
            catch
            {

            }
        }
        /// <summary>
        /// Excelを強制的に閉じる
        /// </summary>
        public void Kill()
        {
            // Matches every process named EXCEL on the machine, not only the one this object
            // started. The finally block disposes each Process handle even if a Kill throws part
            // way through.
            Process[] processes = Process.GetProcessesByName("EXCEL");
            try
            {
                foreach (Process p in processes) { p.Kill(); }
            }
            finally
            {
                foreach (Process p in processes) { p.Dispose(); }
            }
        }
        /// <summary>
        /// シートの追加
        /// </summary>
        /// <param name="name"></param>
        public void Add(string name)
        {
            // A taken name gets the current time appended, so "Data" at 14:05:09 becomes
            // "Data140509".
            if (Search(name)) { name += DateTime.Now.ToString("HHmmss"); }
            // With every argument missing, Excel inserts the new sheet before the active one; it
            // becomes _worksheet and is selected.
            _worksheet = _workbook.Worksheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            _worksheet.Name = name;
            _worksheet.Select(Type.Missing);
        }
        /// <summary>
        /// シートの検索
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool Search(string name)
        {
            // Worksheets is a 1-based COM collection, so the loop runs from Count down to 1. An
            // empty name match is never skipped, and the comparison is the exact, case-sensitive
            // C# string equality.
            for (int i2 = _workbook.Worksheets.Count;
                0 < i2; i2--)
            {
                Worksheet sheet = _workbook.Worksheets[i2];
                if (name == sheet.Name)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// シートを開く
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool Sheets(string name)
        {
            try
            {
                // A sheet name that does not exist makes the indexer throw, which returns false
                // and leaves the previous _worksheet in place.
                _worksheet = _workbook.Sheets[name];
                _worksheet.Activate();
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// ブック名の取得
        /// </summary>
        /// <returns></returns>
        public string GetBookName()
        {
            return _workbook.Name;
        }
        /// <summary>
        /// シート名の取得
        /// </summary>
        /// <returns></returns>
        public string GetSheetName()
        {
            return _worksheet.Name;
        }
        /// <summary>
        /// チェックボックスが有効か
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool CheckBox(string name)
        {
            bool result = false;
            Shapes shapes = null;
            Shape shape = null;
            try
            {
                shapes = _worksheet.Shapes;
                // Shapes is 1-based. Every shape is visited, so if several checkboxes share the
                // same alternative text, the last one wins.
                for (int i = 1; i <= shapes.Count; i++)
                {
                    shape = shapes.Item(i);
                    // Checkboxes are picked out by a shape name that begins with "Check Box" and
                    // found by the AlternativeText set on them, not by their shape name.
                    if (shape.Name.StartsWith("Check Box") && name == shape.AlternativeText)
                    {
                        dynamic ole = shape.DrawingObject;
                        // The form control's Value is read late-bound through DrawingObject, and
                        // any positive value counts as checked.
                        result = (0 < (int)ole.Value);
                    }
                    // Each shape is released inside the loop. The finally block releases shape
                    // again in case an exception left the current one unreleased, and an exception
                    // returns whatever result was found so far.
                    this.ReleaseObj(ref shape);
                }
            }
            catch
            {
            }
            finally
            {
                this.ReleaseObj(ref shapes);
                this.ReleaseObj(ref shape);
            }
            return result;
        }
        #endregion
        #region MyRegion
        /// <summary>
        /// 印刷のページ数の設定
        /// </summary>
        /// <param name="wide"></param>
        /// <param name="tall"></param>
        public void PDFParam(int wide = 1, int tall = 0, int zoom = 0)
        {
            // A positive zoom sets a fixed print scale in percent. Zero or less sets Zoom to
            // false, which makes Excel use the FitToPages values instead.
            if (0 < zoom)
            {
                _worksheet.PageSetup.Zoom = zoom;
            }
            else
            {
                _worksheet.PageSetup.Zoom = false;
            }
            // A count of zero or less writes false, meaning no page limit in that direction. The
            // defaults, wide 1 and tall 0, print one page wide and as many pages tall as the
            // content needs.
            if (0 < wide)
            {
                _worksheet.PageSetup.FitToPagesWide = wide;
            }
            else
            {
                _worksheet.PageSetup.FitToPagesWide = false;
            }
            if (0 < tall)
            {
                _worksheet.PageSetup.FitToPagesTall = tall;
            }
            else
            {
                _worksheet.PageSetup.FitToPagesTall = false;
            }
        }
        /// <summary>
        /// スプレッドシートの数の取得
        /// </summary>
        /// <returns></returns>
        public int GetBooksCount()
        {
            // Counts the workbooks open in this Excel instance, not only the one held in
            // _workbook.
            return _workbooks.Count;
        }

        #endregion
        #region 
        /// <summary>
        /// セルへ書き込み
        /// </summary>
        /// <param name="address"></param>
        /// <param name="value"></param>
        public void WriteCell(string address, object value)
        {
            // Addresses such as "B2" or "A1:C3" are resolved on _worksheet. An array value can
            // fill a block, and invalid addresses throw to the caller.
            _worksheet.Cells.Range[address].Value = value;
        }
        /// <summary>
        /// セルから読み出し
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public string ReadCell(string address)
        {
            object value = _worksheet.Cells.Range[address].Value;
            // An empty cell reads as null and is returned as "". Other values come back through
            // ToString, so numbers and dates use the current culture's format.
            if (value == null)
            {
                return "";
            }
            return value.ToString();
        }
        /// <summary>
        /// 領域で指定し読み出し
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public object[,] ReadRange(string from, string to)
        {
            // Range.Value returns a 1-based object[,] for a block of cells but a single value for
            // one cell; ToArray makes both cases look the same.
            return ToArray(_worksheet.Range[from, to].Value);
        }
        /// <summary>
        /// 領域で指定し読み出し
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public object[,] ReadRange(string address)
        {
            return ToArray(_worksheet.Range[address].Value);
        }
        /// <summary>
        /// 1セルの値（配列でない）は 1 行 1 列の配列にする
        /// </summary>
        /// <param name="value">Range.Value</param>
        /// <returns></returns>
        private static object[,] ToArray(object value)
        {
            if (value is object[,] values)
            {
                return values;
            }
            // The array is built with lower bounds of 1 so that a single cell reads as [1,1], just
            // like a block. For example, ReadRange("C3") gives an array whose [1,1] holds C3's
            // value, or null if C3 is empty.
            var cell = (object[,])Array.CreateInstance(typeof(object), new[] { 1, 1 }, new[] { 1, 1 });
            cell[1, 1] = value;
            return cell;
        }
        /// <summary>
        /// 列（または列の範囲）で値のある最終行の取得
        /// </summary>
        /// <param name="colum">列（"A"）または列の範囲（"A:J"）</param>
        /// <returns>最終行（値がないとき、失敗したときは0）</returns>
        public int GetMaxRow(string colum)
        {
            Range range = null;
            Range last = null;
            try
            {
                // A single column "A" becomes "A:A", and an address that already has a colon, such
                // as "A:J", is used as it is.
                string address = colum.Contains(':') ? colum : colum + ":" + colum;
                range = _worksheet.Range[address];
                // Searching for "*" backwards by rows from the range's default start wraps round
                // to the bottom, so the first hit is the lowest row holding a value in any of the
                // columns. Values in A1 to A57, with gaps, give 57.
                last = range.Find("*", Type.Missing, XlFindLookIn.xlValues, XlLookAt.xlPart,
                    XlSearchOrder.xlByRows, XlSearchDirection.xlPrevious);
                if (last == null)
                {
                    return 0;
                }
                return last.Row;
            }
            catch
            {
                return 0;
            }
            finally
            {
                this.ReleaseObj(ref last);
                this.ReleaseObj(ref range);
            }
        }
        #endregion
        #region 図
        /// <summary>
        /// セル領域に図を見開きで出力
        /// </summary>
        /// <param name="area">セル領域</param>
        /// <param name="imagefile">図ファイルのパス</param>
        /// <returns></returns>
        public bool SetPicture(string area, string imagefile)
        {
            // "B2:F10" is split into "B2" and "F10", while an address with no colon is passed on
            // with an empty end cell. Aspect ratio is always kept and old pictures are never
            // deleted.
            int index = area.IndexOf(':');
            if (index < 0)
            {
                return SetPicture(area, "", imagefile, true, false);
            }
            string cell1 = area.Substring(0, index);
            string cell2 = area.Substring(index + 1);
            return SetPicture(cell1, cell2, imagefile, true, false);
        }
        /// <summary>
        /// 始点と終点を指定して図を出力
        /// </summary>
        /// <param name="cell1">始点</param>
        /// <param name="cell2">終点</param>
        /// <param name="imagefile">図ファイルのパス</param>
        /// <param name="aspect">アスペクト比を一定するかどうか</param>
        /// <param name="delete">図を出力する前に削除するかどうか</param>
        /// <returns></returns>
        public bool SetPicture(string cell1, string cell2, string imagefile,
            bool aspect = true, bool delete = false)
        {
            // Nothing is drawn when ExcelUtil.GetCellArea returns false. Its two outputs give the
            // width (from rcell1) and the height (from rcell2) used below.
            if (!ExcelUtil.GetCellArea(cell1, cell2, out string rcell1, out string rcell2))
            {
                return false;
            }
            // Deletion uses the original cell1 and cell2, not the cells returned by GetCellArea.
            if (delete) { this.DeletePicture(cell1, cell2); }
            dynamic range = null;
            dynamic range2 = null;
            dynamic range3 = null;
            dynamic shape = null;
            try
            {
                range = _worksheet.Range[cell1];
                double left = (double)range.Left;
                double top = (double)range.Top;
                double width;
                double height;
                if ("" != cell2)
                {
                    range2 = _worksheet.Range[rcell1];
                    range3 = _worksheet.Range[rcell2];
                    width = (double)range2.Width;
                    height = (double)range3.Height;
                }
                else
                {
                    width = (double)range.Width;
                    height = (double)range.Height;
                }
                if (aspect)
                {
                    // This first copy is only for measuring. It is inserted at size 0 by 0, and
                    // ScaleHeight and ScaleWidth of 1 relative to the original size restore the
                    // image's own size.
                    shape = _worksheet.Shapes.AddPicture(imagefile,
                         MsoTriState.msoFalse,
                         MsoTriState.msoTrue,
                         0, 0, 0, 0);
                    shape.LockAspectRatio = MsoTriState.msoTrue;
                    shape.ScaleHeight(1, MsoTriState.msoTrue);
                    shape.ScaleWidth(1, MsoTriState.msoTrue);
                    int marginWidth = 3;
                    int marginHeight = 3;
                    // t1 and t2 are how far the image must scale to fit the width and the height.
                    // Because LockAspectRatio is on, each assignment to Width or Height also
                    // rescales the other side, so the smaller ratio decides the size and the
                    // margin of 3 points shrinks both sides.
                    double t1 = (double)(width / shape.Width);
                    double t2 = (double)(height / shape.Height);
                    // Example: a 300 by 200 area and a 400 by 400 image give t1 = 0.75 and t2 =
                    // 0.5. Width 397 pulls Height to 397; Height 397 × 0.5 − 3 = 195.5 pulls Width
                    // to 195.5, so the picture ends up 195.5 square.
                    if (t2 < t1)
                    {
                        shape.Width = shape.Width - marginWidth;
                        shape.Height = shape.Height * t2 - marginHeight;
                    }
                    else
                    {
                        shape.Width = shape.Width * t1 - marginWidth;
                        shape.Height = shape.Height - marginHeight;
                    }
                    double pictureWidth = (double)shape.Width;
                    double pictureHeight = (double)shape.Height;
                    // Centres the picture in the area. Continuing the example, left moves by (300
                    // − 195.5) / 2 = 52.25 and top by (200 − 195.5) / 2 = 2.25.
                    left = left + (width - pictureWidth) / 2;
                    top = top + (height - pictureHeight) / 2;
                    shape.Delete();
                    // The measured copy is deleted and the image is inserted again at its final
                    // place and size. It is embedded in the workbook rather than linked, since
                    // LinkToFile is false and SaveWithDocument is true.
                    shape = _worksheet.Shapes.AddPicture(imagefile,
                        MsoTriState.msoFalse,
                        MsoTriState.msoTrue,
                        (float)left, (float)top,
                        (float)pictureWidth, (float)pictureHeight);
                }
                else
                {
                    // Without the aspect lock, the picture fills the area less 10% of each side,
                    // split evenly: a 300 by 200 area gives 270 by 180, placed 15 right and 10
                    // down.
                    double marginW = width * 0.1;
                    double marginH = height * 0.1;

                    left = left + (marginW / 2);
                    top = top + (marginH / 2);

                    width = width - marginW;
                    height = height - marginH;
                    shape = _worksheet.Shapes.AddPicture(imagefile,
                         MsoTriState.msoFalse,
                         MsoTriState.msoTrue,
                         (float)left, (float)top,
                         (float)(width), (float)height);
                }
            }
            catch
            {
                // Any failure, such as an unreadable image file, returns false; the finally block
                // still releases the COM objects.
                return false;
            }
            finally
            {
                this.ReleaseObj(ref shape);
                this.ReleaseObj(ref range);
                this.ReleaseObj(ref range2);
                this.ReleaseObj(ref range3);
            }
            return true;
        }
        /// <summary>
        /// セル領域に図があるか
        /// </summary>
        /// <param name="area"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool ExistShapes(string area,
            MsoShapeType type = MsoShapeType.msoShapeTypeMixed)
        {
            // Splits the area the same way as SetPicture. The default msoShapeTypeMixed means that
            // shapes of any type count.
            int index = area.IndexOf(':');
            if (index < 0)
            {
                return this.ExistShapes(area, "", type);
            }
            string cell1 = area.Substring(0, index);
            string cell2 = area.Substring(index + 1);
            return this.ExistShapes(cell1, cell2, type);
        }
        /// <summary>
        /// セル領域に図があるか
        /// </summary>
        /// <param name="cell1"></param>
        /// <param name="cell2"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool ExistShapes(string cell1, string cell2, MsoShapeType type)
        {
            // Returns false without searching when ExcelUtil.areaCheck rejects the cells.
            if (!ExcelUtil.areaCheck(cell1, cell2))
            {
                return false;
            }
            dynamic range = null;
            dynamic range2 = null;
            dynamic shapes = null;
            try
            {
                if ("" == cell2)
                {
                    range = _worksheet.Range[cell1];
                }
                else
                {
                    range = _worksheet.Range[cell1 + ":" + cell2];
                }
                shapes = _worksheet.Shapes;
                foreach (dynamic shape in shapes)
                {
                    if ((MsoShapeType)shape.Type == type ||
                        MsoShapeType.msoShapeTypeMixed == type)
                    {
                        // A shape's cell block runs from the cell under its top-left corner to the
                        // cell under its bottom-right corner.
                        range2 = _worksheet.Range[shape.TopLeftCell,
                            shape.BottomRightCell];
                        // Intersect returns null when the two ranges share no cell, so any
                        // overlap, even partial, counts. The first match ends the search.
                        if (_application.Intersect(range, range2) != null)
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                this.ReleaseObj(ref range);
                this.ReleaseObj(ref range2);
                this.ReleaseObj(ref shapes);
            }
            return false;
        }
        #endregion
        #region 図の複写
        /// <summary>
        /// コピー
        /// </summary>
        /// <param name="area"></param>
        /// <returns></returns>
        public bool CopyPicture(string area)
        {
            int index = area.IndexOf(':');
            if (index < 0)
            {
                return this.CopyPicture(area, "");
            }
            string cell1 = area.Substring(0, index);
            string cell2 = area.Substring(index + 1);
            return this.CopyPicture(cell1, cell2);
        }
        /// <summary>
        /// コピー
        /// </summary>
        /// <param name="cell1"></param>
        /// <param name="cell2"></param>
        /// <returns></returns>
        public bool CopyPicture(string cell1, string cell2)
        {
            if (!ExcelUtil.areaCheck(cell1, cell2))
            {
                return false;
            }
            dynamic range = null;
            dynamic range2 = null;
            dynamic shapes = null;
            try
            {
                if ("" == cell2)
                {
                    range = _worksheet.Range[cell1];
                }
                else
                {
                    range = _worksheet.Range[cell1 + ":" + cell2];
                }
                shapes = _worksheet.Shapes;
                foreach (dynamic shape in shapes)
                {
                    // Only msoPicture shapes are considered, so other drawings and form controls
                    // in the area are ignored.
                    if ((MsoShapeType)shape.Type == MsoShapeType.msoPicture)
                    {
                        range2 = _worksheet.Range[shape.TopLeftCell,
                            shape.BottomRightCell];
                        if (_application.Intersect(range, range2) != null)
                        {
                            // Puts a bitmap of the first overlapping picture, as it looks on
                            // screen, on the clipboard; false means no picture overlapped the
                            // area.
                            shape.CopyPicture(XlPictureAppearance.xlScreen,
                                XlCopyPictureFormat.xlBitmap);
                            return true;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                this.ReleaseObj(ref range);
                this.ReleaseObj(ref range2);
                this.ReleaseObj(ref shapes);
            }
            return false;
        }
        #endregion
        #region 図の削除
        /// <summary>
        /// 削除
        /// </summary>
        /// <param name="area"></param>
        /// <returns></returns>
        public bool DeletePicture(string area)
        {
            int index = area.IndexOf(':');
            if (index < 0)
            {
                return this.DeletePicture(area, "");
            }
            string cell1 = area.Substring(0, index);
            string cell2 = area.Substring(index + 1);
            return this.DeletePicture(cell1, cell2);
        }
        /// <summary>
        /// 削除
        /// </summary>
        /// <param name="cell1"></param>
        /// <param name="cell2"></param>
        /// <returns></returns>
        public bool DeletePicture(string cell1, string cell2)
        {
            if (!ExcelUtil.areaCheck(cell1, cell2))
            {
                return false;
            }
            dynamic range = null;
            dynamic range2 = null;
            dynamic shapes = null;
            try
            {
                if ("" == cell2)
                {
                    range = _worksheet.Range[cell1];
                }
                else
                {
                    range = _worksheet.Range[cell1 + ":" + cell2];
                }
                shapes = _worksheet.Shapes;
                foreach (dynamic shape in shapes)
                {
                    // Every overlapping picture is deleted, not only the first. SetPicture calls
                    // this when its delete option is true.
                    if ((MsoShapeType)shape.Type == MsoShapeType.msoPicture)
                    {
                        range2 = _worksheet.Range[shape.TopLeftCell,
                            shape.BottomRightCell];
                        if (_application.Intersect(range, range2) != null)
                        {
                            shape.Delete();
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                this.ReleaseObj(ref range);
                this.ReleaseObj(ref range2);
                this.ReleaseObj(ref shapes);
            }
            // True is returned even when no picture overlapped the area; false means only an
            // invalid area or an exception.
            return true;
        }
        #endregion
    }
}
