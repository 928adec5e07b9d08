/*
 * Combines and resizes card images: ConsolidationImage puts a front and an optional back on one
 * framed canvas, ConvBCImage rewrites an image file as a portrait JPEG at the transfer size, and
 * ResizeBCImage scales a bitmap to the view size, swapping width and height for portrait input.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace BCTP.common
{
    class BcImageOperation
    {
        //名刺合成
        public Bitmap ConsolidationImage(Bitmap SrcBmp, Bitmap SrcBmp2)
        {
            // A landscape front doubles the height plus a 10-pixel gap and a portrait or square
            // one doubles the width: a 546x330 front gives a 546x670 canvas with the back drawn
            // from y 340. Without a back the canvas is the front's size.
            int PlusWidht = SrcBmp.Width;
            int PlusHeight = SrcBmp.Height;
            if (SrcBmp2 != null)
            {
                //横長の場合は下に、縦長の場合は右に並べる
                if (PlusWidht <= PlusHeight)
                {
                    PlusWidht = PlusWidht + SrcBmp.Width + 10;
                }
                else
                {
                    PlusHeight = PlusHeight + SrcBmp.Height + 10;
                }
            }

            Bitmap CmbBmp = new Bitmap(PlusWidht, PlusHeight);
            Graphics DrowBmp = Graphics.FromImage(CmbBmp);
            Pen PenExp = new Pen(Color.Black, 2);

            try
            {
                DrowBmp.DrawImage(SrcBmp, 0, 0, SrcBmp.Width, SrcBmp.Height);
                DrowBmp.DrawRectangle(PenExp, 1, 1, SrcBmp.Width - 2, SrcBmp.Height - 2);
                if (SrcBmp2 != null)
                {
                    // Both branches rotate SrcBmp2 itself when its orientation differs from the
                    // front's, so a caller that reuses the back image after this call sees it
                    // rotated.
                    if (SrcBmp.Width > SrcBmp.Height)
                    {
                        if (SrcBmp2.Width < SrcBmp2.Height)
                        {
                            // The back is turned to match the front's orientation and is then
                            // stretched to the front's size, and framed at that size.
                            SrcBmp2.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        }
                        DrowBmp.DrawImage(SrcBmp2, 0, SrcBmp.Height + 10, SrcBmp.Width, SrcBmp.Height);
                        DrowBmp.DrawRectangle(PenExp, 1, SrcBmp.Height + 10 + 1, SrcBmp.Width - 2, SrcBmp.Height - 2);
                    }
                    else
                    {
                        if (SrcBmp2.Width > SrcBmp2.Height)
                        {
                            SrcBmp2.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        }
                        DrowBmp.DrawImage(SrcBmp2, SrcBmp.Width + 10, 0, SrcBmp.Width, SrcBmp.Height);
                        DrowBmp.DrawRectangle(PenExp, SrcBmp.Width + 10 + 1, 1, SrcBmp.Width - 2, SrcBmp.Height - 2);
                    }
                }
            }
            finally
            {
                if (DrowBmp != null) DrowBmp.Dispose();
                if (PenExp != null) PenExp.Dispose();
            }

            return CmbBmp;
        }

        /// <summary>
        /// 画像変換処理（縦横逆）＋リサイズ
        /// </summary>
        /// <param name="imageFilePath">画像ファイルパス</param>
        public void ConvBCImage(string imageFilePath)
        {
            Bitmap CnvBmp;
            // The source bitmap is disposed before saving because GDI+ keeps a file opened by new
            // Bitmap(path) locked until disposal, and the result is written back over that same
            // path.
            Bitmap KeepBmp = new Bitmap(imageFilePath);

            if (KeepBmp.Width > KeepBmp.Height)
            {
                KeepBmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
            }

            // Scaling stretches to transferBCWidth by transferBCHeight without keeping the aspect
            // ratio.
            CnvBmp = new Bitmap(KeepBmp, (int)BCSize.transferBCWidth, (int)BCSize.transferBCHeight);
            KeepBmp.Dispose();
            CnvBmp.Save(imageFilePath, ImageFormat.Jpeg);
            CnvBmp.Dispose();
        }

        /// <summary>
        /// 画像変換処理（リサイズ処理）
        /// </summary>
        /// <param name="SrcBmp">リサイズ画像(BcImage)</param>
        /// <returns>処理結果</returns>
        public Bitmap ResizeBCImage(Bitmap SrcBmp)
        {
            Bitmap ResizeImage;
            // Landscape input gets viewBCWidth by viewBCHeight and anything else the swapped pair;
            // the source is left untouched and the new bitmap belongs to the caller.
            if (SrcBmp.Width > SrcBmp.Height)
            {
                ResizeImage = new Bitmap(SrcBmp, (int)BCSize.viewBCWidth, (int)BCSize.viewBCHeight);
            }
            else
            {
                ResizeImage = new Bitmap(SrcBmp, (int)BCSize.viewBCHeight, (int)BCSize.viewBCWidth);
            }
            return ResizeImage;
        }
    }
}
