/*
 * Loads one image file into a Bitmap: the constructor takes the path, CreateBitmap does the
 * loading, and GetBitmap hands back the result, which stays null if the file is missing or cannot
 * be read. TIFF files, matched by extension in any letter case, go straight to the native loader
 * in ExpBitmap.dll; other files are tried with GDI+ first and fall back to that loader when GDI+
 * throws.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace BCTP
{
    public class SubThread
    {
        [DllImport("ExpBitmap.dll", EntryPoint = "LoadTiffAsHBitmap")]
        private static extern IntPtr LoadTiffAsHBitmap(string inFile);

        [DllImport("GDI32.DLL")]
        private static extern bool DeleteObject(IntPtr hbm);

        Bitmap resultBitmap = null;
        String imageFileName = "";

        public SubThread(String str)
        {
            imageFileName = str;
            resultBitmap = null;
        }

        public void CreateBitmap()
        {
            if (File.Exists(imageFileName))
            {
                String extTmp = Path.GetExtension(imageFileName).ToLower();
                if (extTmp == common.Util.TIFF_EXP1 || extTmp == common.Util.TIFF_EXP2)
                {
                    SetBitMap(imageFileName);
                }
                else
                {
                    try
                    {
                        resultBitmap = new Bitmap(imageFileName);
                    }
                    catch
                    {
                        SetBitMap(imageFileName);
                    }
                }
            }
        }

        /// <summary>
        /// Any failure is swallowed and leaves resultBitmap unchanged; the GDI handle is released
        /// in finally, after Image.FromHbitmap has made its own bitmap from it.
        /// </summary>
        private void SetBitMap(String imageFileName)
        {
            IntPtr hbm = IntPtr.Zero;

            try
            {
                hbm = LoadTiffAsHBitmap(imageFileName);

                resultBitmap = Image.FromHbitmap(hbm);
            }
            catch
            {
            }
            finally
            {
                if (hbm != IntPtr.Zero)
                {
                    DeleteObject(hbm);
                    hbm = IntPtr.Zero;
                }
            }
        }

        public Bitmap GetBitmap()
        {
            return resultBitmap;
        }
    }
}
