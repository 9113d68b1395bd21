/*
 * Helpers for Excel column letters and cell references, plus a check that Excel can be started.
 * FromBase26 and ToBase26 convert between column letters and 1-based column numbers that have no
 * zero digit, and ToColumnNumber narrows the result to int. areaCheck and GetCellArea split a
 * reference such as "B2:D5" into letters and row numbers and check that the end lies right of and
 * below the start. Available starts Excel through COM and compares its version.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Extraction
{
    /// <summary>
    /// Excel情報
    /// </summary>
    public static class ExcelUtil
    {
        /// <summary>
        /// Minimum version for Available, compared as a string.
        /// </summary>
        const string EXCEL_VERSION = "14.0";

        /// <summary>
        /// Excelインストール確認
        /// </summary>
        /// <returns></returns>
        public static bool Available()
        {
            Type type = Type.GetTypeFromProgID("Excel.Application");
            if (type == null) return false;

            object obj = null;
            try
            {
                obj = Activator.CreateInstance(type);
                if (obj == null) return false;
                // Version is read through a late-bound property get and compared as a string, not
                // as a number, so any value ordering before EXCEL_VERSION is rejected.
                if (0 > obj.GetType().InvokeMember("Version", BindingFlags.GetProperty, null, obj, null).ToString().CompareTo(EXCEL_VERSION)) return false;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // The COM instance is released even when creation succeeds but the version check
                // fails or throws.
                if (obj != null) Marshal.FinalReleaseComObject(obj);
            }
            return true;
        }

        public static int ToColumnNumber(string column)
        {
            // Lowercase letters are accepted because they are uppercased first. Invalid characters
            // make FromBase26 return 0.
            var columnNumber = FromBase26(column.ToUpper());
            if (int.MaxValue < columnNumber) throw new ArgumentOutOfRangeException("列の最大(FXSHRXW)を超えました");
            return Convert.ToInt32(columnNumber);
        }


        /// <summary>
        /// 基数26の文字列から10進数に変換する
        /// </summary>
        /// <param name="self">基数26の文字列（A～Z）</param>
        /// <returns>10進に変換した数</returns>
        public static long FromBase26(this string self)
        {
            if (string.IsNullOrEmpty(self)) return 0;
            long ret = 0L;
            var b26 = self.ToCharArray();
            var pow = self.Length - 1;
            foreach (char c in b26)
            {
                // 0x40 is the code just before 'A', so A maps to 1 and Z to 26. Any other
                // character makes the whole result 0. Example: "AB" = 1*26 + 2 = 28.
                int i = c - 0x40;
                if ((i < 1) || (26 < i)) return 0;
                ret += i * (long)Math.Pow(26, pow--);
            }
            return ret;
        }

        /// <summary>
        /// 10進数から基数26の文字列に変換する
        /// </summary>
        /// <param name="self">10進数</param>
        /// <returns>基数26の文字列（A～Z）</returns>
        public static string ToBase26(this long self)
        {
            if (self <= 0) return string.Empty;
            // There is no zero digit, so a remainder of 0 stands for Z. Example: 52 gives bnum 26
            // and (52-26)/26 = 1, which is "A", so the result is "AZ". 28 gives "AB".
            long bnum = ((self % 26) == 0) ? 26 : (self % 26);
            if (self == bnum) return ((char)(bnum + 0x40)).ToString();
            return ((self - bnum) / 26).ToBase26() + ((char)(bnum + 0x40));
        }

        public static bool areaCheck(string area)
        {
            int fi = area.IndexOf(':');
            // A single cell is checked with an empty second cell, which skips the range-order
            // checks.
            if (fi < 0) return areaCheck(area, "");

            return areaCheck(area.Substring(0, fi), area.Substring(fi + 1));
        }
        public static bool areaCheck(string cell1, string cell2)
        {
            string cellW, cellH;
            return GetCellArea(cell1, cell2, out cellW, out cellH);
        }

        public static bool GetCellArea(string cell1, string cell2, out string cellW, out string cellH)
        {
            cellW = "";
            cellH = "";
            try
            {
                // Match is unanchored and takes the first run of letters followed by digits. A
                // cell with no such run yields empty groups, and TryParse then fails.
                var r = new Regex("([a-zA-Z]+)(\\d+)");

                var m1 = r.Match(cell1);
                var c1 = m1.Groups[1].Value;
                var i1 = m1.Groups[2].Value;

                int ic1;
                if (!int.TryParse(i1, out ic1)) return false;

                if ("" != cell2)
                {
                    var m2 = r.Match(cell2);
                    var c2 = m2.Groups[1].Value;
                    var i2 = m2.Groups[2].Value;

                    int ic2;
                    if (!int.TryParse(i2, out ic2)) return false;

                    var cc1 = ToColumnNumber(c1);
                    var cc2 = ToColumnNumber(c2);
                    // The start must not be right of or below the end. Equal cells pass.
                    if ((cc2 < cc1) || (ic2 < ic1)) return false;

                    // Example: B2 and D5 give cellW "B2:D2" (top row across) and cellH "B2:B5"
                    // (left column down).
                    cellW = cell1 + ":" + c2 + i1;
                    cellH = cell1 + ":" + c1 + i2;
                }
            }
            catch
            {
                // Exceptions, such as a column beyond int range from ToColumnNumber, are reported
                // as false.
                return false;
            }
            return true;
        }

        public static bool IsCellString(string cell)
        {
            try
            {
                var r = new Regex("([a-zA-Z]+)(\\d+)");

                var m = r.Match(cell);
                var c = m.Groups[1].Value;
                var i = m.Groups[2].Value;

                // StartsWith and EndsWith make the unanchored match count only when letters begin
                // the string and digits end it, so "x A1" and "A1x" fail.
                if (!cell.StartsWith(c)) return false;
                if (!cell.EndsWith(i)) return false;

                int ii;
                if (!int.TryParse(i, out ii)) return false;
                // The row must be positive. Digits too long for int fail TryParse and also return
                // false.
                if (ii <= 0 ) return false;

                return true;
            }
            catch
            {
            }
            return false;
        }

        public static bool IsAlphabetString(string s)
        {
            if (string.IsNullOrEmpty(s)) return false;

            foreach (var c in s)
            {
                // char.IsLetter accepts any Unicode letter, not only A–Z.
                if (char.IsLetter(c) == false) return false;
            }
            return true;
        }
    }
}
