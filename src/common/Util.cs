/*
 * Shared helpers for CSV import and image files: culture-dependent conversion of CSV text into an
 * index character or a normalised string, a check that GDI+ can open an image, copying readable
 * images or converting others through the native Tif2Bmp, and TempFile, which holds a random path
 * in the system temp folder.
 */
using Microsoft.VisualBasic;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;

namespace BCTP.common
{
    class Util
    {
        /// <summary>
        /// Compared with extensions lowered by ToLower, so .TIF and .Tiff match as well.
        /// </summary>
        public static string TIFF_EXP1 = ".tif";
        public static string TIFF_EXP2 = ".tiff";

        /// <summary>
        /// RegexPatternOne matches one ASCII letter or digit and RegexPatternAll one full-width
        /// letter or digit.
        /// </summary>
        public const string RegexPatternOne = "[a-zA-Z0-9]";
        public const string RegexPatternAll = "[ａ-ｚＡ-Ｚ０-９]";

        #region  共通モジュール

        [DllImport("ExpBitmap.dll", EntryPoint = "Tif2Bmp")]
        private static extern int Tif2Bmp(string inFile, string outFile);

        private Util()
        {
        }

        /// <summary>
        ///     CSV入力値コンバート処理
        /// </summary>
        /// 
        /// <param name="ConvStr">コンバート対象文字列</param>
        /// <returns>対象文字列をかな文字の場合は全角変換
        ///          英数字の場合は半角変換する</returns>
        public static string ConvCSVStr(string ConvStr)
        {
            string strCnvBuf = "";
            CultureInfo jaCultureInfo = CultureInfo.GetCultureInfo("ja");
            CultureInfo jaJPCultureInfo = CultureInfo.GetCultureInfo("ja-JP");
            CultureInfo curCultureInfo = Thread.CurrentThread.CurrentUICulture;       // システムで使われている言語を取得する

            // Null input gives an empty string; outside the ja and ja-JP UI cultures the whole
            // text is returned unchanged, not one character.
            if (ConvStr != null)
            {
                if (curCultureInfo.Equals(jaJPCultureInfo) ||
                    curCultureInfo.Equals(jaCultureInfo))
                {
                    // The text is made narrow katakana first so that hiragana, katakana and
                    // full-width letters reduce to a comparable first character: "abc" gives "A"
                    // and "カナ" gives "か". An empty string gives an empty result.
                    strCnvBuf = Strings.StrConv(ConvStr, VbStrConv.Narrow | VbStrConv.Katakana, 0);
                    if (strCnvBuf.Length > 0)
                    {
                        Regex patternOne = new Regex(Util.RegexPatternOne);
                        strCnvBuf = strCnvBuf.Substring(0, 1);
                        if (patternOne.IsMatch(strCnvBuf))
                        {
                            strCnvBuf = strCnvBuf.ToUpper();
                        }
                        else
                        {
                            strCnvBuf = Strings.StrConv(strCnvBuf, VbStrConv.Wide | VbStrConv.Hiragana, 0);
                        }
                    }
                }
                else
                {
                    strCnvBuf = ConvStr;
                }
            }
            return strCnvBuf;
        }

        
        /// <summary>
        ///     CSV入力値コンバート処理(ALL)
        /// </summary>
        /// 
        /// <param name="ConvStr">コンバート対象文字列</param>
        /// <returns>対象文字列をかな文字の場合は全角変換
        ///          英数字の場合は半角変換する</returns>
        public static string ConvCSVAllStr(string ConvStr)
        {
            // Under a Japanese UI culture the whole string is made wide hiragana and then each
            // full-width letter or digit is narrowed and upper-cased, so "abcカナ" becomes "ABCかな";
            // other cultures return the text as is and null gives an empty string.
            CultureInfo jaCultureInfo = CultureInfo.GetCultureInfo("ja");
            CultureInfo jaJPCultureInfo = CultureInfo.GetCultureInfo("ja-JP");
            CultureInfo curCultureInfo = Thread.CurrentThread.CurrentUICulture;       // システムで使われている言語を取得する
            string strCnvBuf = "";

            if (ConvStr != null)
            {
                if (curCultureInfo.Equals(jaJPCultureInfo) ||
                    curCultureInfo.Equals(jaCultureInfo))
                {
                    strCnvBuf = Strings.StrConv(ConvStr, VbStrConv.Wide | VbStrConv.Hiragana, 0);
                    strCnvBuf = Regex.Replace(strCnvBuf, Util.RegexPatternAll, new MatchEvaluator(NarrowAndToUpper));
                }
                else
                {
                    strCnvBuf = ConvStr;
                }
            }

            return strCnvBuf;
        }

        /// <summary>
        ///     CSVコンバート時の文字列変換処理
        /// </summary>
        /// 
        /// <param name="m">コンバート対象文字列(Match)</param>
        /// <returns>対象文字列をかな文字の場合は全角変換
        ///          英数字の場合は半角変換する</returns>
        public static string NarrowAndToUpper(Match m)
        {
            CultureInfo jaCultureInfo = CultureInfo.GetCultureInfo("ja");
            CultureInfo jaJPCultureInfo = CultureInfo.GetCultureInfo("ja-JP");
            CultureInfo curCultureInfo = Thread.CurrentThread.CurrentUICulture;       // システムで使われている言語を取得する
            string strCnvBuf = m.Value;

            // Narrowing happens only under ja or ja-JP, but upper-casing happens in every culture.
            if (curCultureInfo.Equals(jaJPCultureInfo) ||
                curCultureInfo.Equals(jaCultureInfo))
            {
                strCnvBuf = Strings.StrConv(m.Value, VbStrConv.Narrow, 0);
            }
            return strCnvBuf.ToUpper();
        }

        /// <summary>
        ///     画像ファイルの画像フォーマットチェック
        /// </summary>
        /// 
        /// <param name="filePath">画像ファイルパス</param>
        /// <returns>画像ファイルがWindows対応のビットマップ形式に準拠しているかどうかを判別する</returns>
        public static bool IsValidateImageFormat(string filePath)
        {
            Bitmap bmp = null;
            bool flg = false;
            // The file counts as valid when GDI+ can open it as a Bitmap; any exception gives
            // false, and the bitmap is disposed at once so the file is not left locked.
            try
            {
                bmp = new Bitmap(filePath);
                flg = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                if (bmp != null)
                {
                    bmp.Dispose();
                }
            }
            return flg;
        }

        /// <summary>
        ///     Windowsフォーマットの画像ファイル生成処理
        /// </summary>
        /// 
        /// <param name="srcFilePath">元の画像のファイルパス</param>
        /// <param name="destFilePath">新規の画像のファイルパス</param>
        /// <returns>Windows画像ファイルの生成が正常終了したかどうかを判別する</returns>
        public static bool CreateImageFile(string srcFilePath, string destFilePath)
        {
            bool returnValue = false;
            if (String.IsNullOrEmpty(srcFilePath) || !File.Exists(srcFilePath))
            {
                //ファイルが存在しない
                return returnValue;
            }
            String extTmp = Path.GetExtension(srcFilePath).ToLower();
            // TIFF files go to the native Tif2Bmp, where 0 means success; other files are copied
            // unchanged, overwriting destFilePath, when GDI+ can open them, and are handed to
            // Tif2Bmp as a last attempt when it cannot.
            if (extTmp == TIFF_EXP1 || extTmp == TIFF_EXP2)
            {
                if (Tif2Bmp(srcFilePath, destFilePath) == 0)
                {
                    returnValue = true;
                }
            }
            else
            {
                if (IsValidateImageFormat(srcFilePath))
                {
                    File.Copy(srcFilePath, destFilePath, true);
                    returnValue = true;
                }
                else
                {
                    if (Tif2Bmp(srcFilePath, destFilePath) == 0)
                    {
                        returnValue = true;
                    }
                }
            }

            return returnValue;
        }
        #endregion
    }


    /// <summary>
    /// The constructor only chooses a path and creates no file; Get returns that path, and Delete
    /// does nothing when the file is absent.
    /// </summary>
    class TempFile
    {
        string TempFullPathName { get; set; }

        public TempFile()
        {
            var TempFolder = Path.GetTempPath();

            if( !Directory.Exists( TempFolder ) ) Directory.CreateDirectory(TempFolder);

            string TempFile = System.IO.Path.GetRandomFileName();

            // Path.GetTempPath ends with a directory separator, so plain concatenation gives a
            // valid path.
            TempFullPathName = TempFolder + TempFile;

        }


        public string Get()
        {
            return TempFullPathName;
        }

        public void Delete()
        {
            if (File.Exists(TempFullPathName))
            {
                File.Delete(TempFullPathName);
            }
        }

        public bool Exists()
        {
            bool flg = false;
            if (File.Exists(TempFullPathName))
            {
                flg = true;
            }
            return flg;
        }

    }
    
}
