/*
 * Guesses the encoding of a byte array by running checks in a fixed order: bytes typical of binary
 * data (with an early UTF-16 exit), pure 7-bit ASCII, JIS escape sequences, and finally a scoring
 * pass for Shift-JIS, EUC-JP and UTF-8 without a byte order mark. The first check that decides
 * returns; if the data looks binary or scoring has no single highest score, the result is null.
 */
using System.Text;

namespace Extraction
{
    /// <summary>
    /// テキスト文字コード取得
    /// </summary>
    public static class TextCode
    {
        /// <summary>
        /// テキスト文字コードを返す
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static Encoding? GetCode(byte[] bytes)
        {
            // バイナリ
            int len = bytes.Length;
            // Any byte up to 0x06, or 0x7F or 0xFF, marks the data as binary, but the scan goes on
            // because a zero byte followed by a byte up to 0x7F returns UTF-16 at once. For
            // example, 41 00 42 00 returns Unicode at index 1, while a lone trailing 00 has no
            // following byte and leaves the data binary.
            bool isBin = false;
            for (int i = 0; i < len; i++)
            {
                byte b = bytes[i];
                if (b <= 0x06 || b == 0x7F || b == 0xFF)
                {
                    isBin = true;
                    if (b == 0x00 && i < len - 1 && bytes[i + 1] <= 0x7F)
                    {
                        // Unicode
                        return Encoding.Unicode;
                    }
                }
            }
            if (isBin == true)
            {// バイナリ
                return null;
            }

            // ASCII
            bool isAscii = true;
            // The escape byte 0x1B is excluded here so that JIS text, which is 7-bit, reaches the
            // escape check below instead of being taken for ASCII.
            for (int i = 0; i < len; i++)
            {
                byte b = bytes[i];
                if (b == 0x1B || 0x80 <= b)
                {
                    isAscii = false;
                    break;
                }
            }
            // An empty array passes both loops and is reported as ASCII.
            if (isAscii == true)
            {
                return Encoding.ASCII;
            }

            // JIS
            for (int i = 0; i < len - 2; i++)
            {
                byte b1 = bytes[i + 0];
                byte b2 = bytes[i + 1];
                byte b3 = bytes[i + 2];
                // Every recognised escape sequence returns the same code page 50220; an ESC that
                // matches none falls through to scoring, and since the loop stops at len - 2, an
                // ESC in the last two bytes is never examined.
                if (b1 == 0x1B)
                {
                    // 漢字コード指定
                    if (b2 == 0x24 && b3 == 0x40)
                        return Encoding.GetEncoding(50220);
                    if (b2 == 0x24 && b3 == 0x42)
                        return Encoding.GetEncoding(50220);
                    // 通常の文字列指定
                    if (b2 == 0x28)
                    {
                        if (b3 == 0x42 || b3 == 0x4A)
                            return Encoding.GetEncoding(50220);
                    }
                    // カタカナ指定
                    if (b2 == 0x28 && b3 == 0x49)
                        return Encoding.GetEncoding(50220);
                    // 補助漢字指定
                    if (i < len - 3)
                    {
                        byte b4 = bytes[i + 3];
                        if (b2 == 0x24 && b3 == 0x28 && b4 == 0x44)
                            return Encoding.GetEncoding(50220);
                        // This branch reads six bytes from i, so it adds the i < len - 5 guard to
                        // the four-byte guard above.
                        if (i < len - 5
                         && b2 == 0x26 && b3 == 0x40
                         && b4 == 0x1B && bytes[i + 4] == 0x24 && bytes[i + 5] == 0x42)
                        {
                            return Encoding.GetEncoding(50220);
                        }
                    }
                }
            }
            // BOMなし SJIS
            int s1 = 0;
            // Each scoring loop counts the bytes that form valid sequences for its encoding and
            // skips past a matched sequence, so no byte is counted twice; an unmatched byte
            // advances by one.
            for (int i = 0; i < len - 1; i++)
            {
                byte b1 = bytes[i + 0];
                byte b2 = bytes[i + 1];
                if ((0x81 <= b1 && b1 <= 0x9F) || (0xE0 <= b1 && b1 <= 0xFC))
                {
                    if ((0x40 <= b2 && b2 <= 0x7E) || (0x80 <= b2 && b2 <= 0xFC))
                    {
                        s1 += 2;
                        i++;
                    }
                }
            }
            // BOMなし EUC-JP
            int e1 = 0;
            for (int i = 0; i < len - 1; i++)
            {
                byte b1 = bytes[i + 0];
                byte b2 = bytes[i + 1];
                if ((0xA1 <= b1 && b1 <= 0xFE && 0xA1 <= b2 && b2 <= 0xFE)
                 || (b1 == 0x8E && 0xA1 <= b2 && b2 <= 0xDF))
                {
                    // EUC-JP scores two-byte pairs in A1–FE and half-width kana after 8E, and
                    // tries three-byte sequences after 8F only when the two-byte test fails.
                    e1 += 2;
                    i++;
                }
                else if (i < len - 2)
                {
                    byte b3 = bytes[i + 2];
                    if (b1 == 0x8F && 0xA1 <= b2 && b2 <= 0xFE && 0xA1 <= b3 && b3 <= 0xFE)
                    {
                        e1 += 3;
                        i += 2;
                    }
                }
            }
            // BOMなし UTF-8
            int u1 = 0;
            for (int i = 0; i < len - 1; i++)
            {
                byte b1 = bytes[i + 0];
                byte b2 = bytes[i + 1];
                // Only two- and three-byte UTF-8 forms score; four-byte sequences add nothing to
                // u1.
                if (0xC0 <= b1 && b1 <= 0xDF && 0x80 <= b2 && b2 <= 0xBF)
                {
                    u1 += 2;
                    i++;
                }
                else if (i < len - 2)
                {
                    byte b3 = bytes[i + 2];
                    if (0xE0 <= b1 && b1 <= 0xEF && 0x80 <= b2 && b2 <= 0xBF && 0x80 <= b3 && b3 <= 0xBF)
                    {
                        u1 += 3;
                        i += 2;
                    }
                }
            }
            // The winner must be strictly higher than both others; a tie at the top, including all
            // three being zero, falls through to null. Trace E3 81 82: Shift-JIS takes E3 81 as a
            // pair (s1 = 2), EUC-JP matches nothing (e1 = 0), UTF-8 matches all three (u1 = 3), so
            // UTF-8 is returned.
            if (e1 > s1 && e1 > u1)
            {
                // EUC-JP
                return Encoding.GetEncoding(51932);
            }
            if (s1 > e1 && s1 > u1)
            {
                // SHIFT-JIS
                return Encoding.GetEncoding(932);
            }
            if (u1 > e1 && u1 > s1)
            {//UTF-8
                return Encoding.UTF8;
            }
            return null;
        }
    }
}
