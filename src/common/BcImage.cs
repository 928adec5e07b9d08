/*
 * Draws a business-card image in memory: a white canvas with a black frame and, when a BcInfo is
 * given, company, department, post and name in the upper part, with address, phone, mail and URL
 * lines below a rule. Both MakeBCImage overloads rebuild the canvas into the img field and return
 * that same Bitmap, and the MakeBCImageFile overloads call them and save img as JPEG, reporting
 * any failure as false.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace BCTP.common
{
    class BcImage
    {
      
        /// <summary>
        /// Holds the most recently drawn canvas; each MakeBCImage call replaces it with a new
        /// Bitmap, and the caller receives this same object.
        /// </summary>
        Bitmap img;
        
        public BcImage()
        {
            img = null;
        }

        /// <summary>
        /// The frame uses fixed pixel coordinates, not BCSize, and its 2-pixel pen is centred on
        /// the rectangle's edges, so the border lies flush with the canvas only while the canvas
        /// keeps the size these coordinates were chosen for.
        /// </summary>
        private void CreateBCBaseImage()
        {
            //ベースイメージ作成(結果格納Bitmap:サイズ546x330px)
            img = new Bitmap((int)BCSize.viewBCWidth, (int)BCSize.viewBCHeight);
            Graphics image_g = Graphics.FromImage(img);
            Pen bsPen = new Pen(Color.Black, 2);

            try
            {
                //ベースイメージメモリ作成(初期化)
                image_g.FillRectangle(Brushes.White, image_g.VisibleClipBounds);
                //ベースイメージメモリ > フレーム:(1,1)→(544,328)
                image_g.DrawRectangle(bsPen, 1, 1, 544, 328);
            }
            finally
            {
                if (image_g != null) image_g.Dispose();
                if (bsPen != null) bsPen.Dispose();
            }
        }

        public Bitmap MakeBCImage()
        {
            //初期処理
            CreateBCBaseImage();
            return img;
        }

        /// <summary>
        /// The company, department, post and name fields are read through Length, so they must not
        /// be null; the remaining fields are only compared or concatenated.
        /// </summary>
        public Bitmap MakeBCImage(BcInfo info)
        {
            //初期処理
            CreateBCBaseImage();
            //描画領域定義
            Graphics drowBcImage = Graphics.FromImage(img);
            //フォント定義
            Font fCompany = new System.Drawing.Font("ＭＳ ゴシック", 18, System.Drawing.FontStyle.Bold);
            Font fNameCenter = new System.Drawing.Font("ＭＳ ゴシック", 26, System.Drawing.FontStyle.Bold);
            Font fTel = new System.Drawing.Font("ＭＳ ゴシック", 9, System.Drawing.FontStyle.Bold);

            // 線の描画イメージ作成
            Pen bsPen = new Pen(Color.Black, 2);

            string strBuf = "";
            string strCompany = "";
            string strDepartment = "";
            string strPost = "";
            string strName = "";

            try
            {
                #region 表情報

                //会社名
                strBuf = info.company;
                // Company names wrap at 15 characters onto a second line and stop at 30: a
                // 40-character name puts characters 0 to 14 on the first line, 15 to 29 on the
                // second, and drops the last 10.
                if (strBuf.Length <= 15)
                {
                    //一行目にそのまま
                    drowBcImage.DrawString(strBuf, fCompany, Brushes.Black, 70, 45);
                }
                else if (strBuf.Length <= 30)
                {
                    //１５文字まで、二行目に残りの文字
                    drowBcImage.DrawString(strBuf.Substring(0, 15), fCompany, Brushes.Black, 70, 45);
                    strBuf = strBuf.Substring(15);
                    drowBcImage.DrawString(strBuf, fCompany, Brushes.Black, 70, 70);
                }
                else
                {
                    //30文字以上
                    drowBcImage.DrawString(strBuf.Substring(0, 15), fCompany, Brushes.Black, 70, 45);
                    strBuf = strBuf.Substring(15, 15);
                    drowBcImage.DrawString(strBuf, fCompany, Brushes.Black, 70, 70);
                }

                //所属12→15文字
                strDepartment = info.department;
                // Department and post are cut to 15 characters and the name, in the larger font,
                // to 10, so long values are truncated instead of wrapped.
                if (strDepartment.Length > 15)
                {
                    strDepartment = strDepartment.Substring(0, 15);
                }
                drowBcImage.DrawString(strDepartment, fCompany, Brushes.Black, 120, 100);

                //肩書き
                strPost = info.post;
                if (strPost.Length > 15)
                {
                    strPost = strPost.Substring(0, 15);
                }
                drowBcImage.DrawString(strPost, fCompany, Brushes.Black, 120, 130);

                //名前
                strName = info.name;
                if (strName.Length > 10)
                {
                    strName = strName.Substring(0, 10);
                }
                drowBcImage.DrawString(strName, fNameCenter, Brushes.Black, 150, 160);
            #endregion

                #region 裏情報

                //線の描画
                drowBcImage.DrawLine(bsPen, 30, 230, 514, 230);

                //住所
                strBuf = info.address1;
                // The two address parts are joined with no separator before the 35-character cut,
                // so a long first part can push the second out entirely.
                strBuf += info.address2;
                if (strBuf.Length > 35)
                {
                    strBuf = strBuf.Substring(0, 35);
                }
                drowBcImage.DrawString(strBuf, fTel, Brushes.Black, 50, 240);

                //TEL1,TEL2,携帯TEL1行
                strBuf = "";
                // Only non-empty numbers are added, each label and number followed by two spaces,
                // so absent numbers leave no gap; for example tel1 "123" alone gives "Tel1 : 123
                // ". The 70-character cut applies to the whole line.
                if (info.tel1 != "")
                {
                    strBuf += "Tel1 : " + info.tel1 + "  ";
                }
                if (info.tel2 != "")
                {
                    strBuf += "Tel2 : " + info.tel2 + "  ";
                }
                if (info.tel3 != "")
                {
                    strBuf += Properties.Resources.TitleCellPhone + info.tel3;
                }
                if (strBuf.Length > 70)
                {
                    strBuf = strBuf.Substring(0, 70);
                }
                drowBcImage.DrawString(strBuf, fTel, Brushes.Black, 50, 260);

                //Email1行
                strBuf = "Mail : " + info.email;
                // The 7-character label counts toward the 70-character limit, leaving 63
                // characters for the address; the URL line below is limited the same way.
                if (strBuf.Length > 70)
                {
                    strBuf = strBuf.Substring(0, 70);
                }
                drowBcImage.DrawString(strBuf, fTel, Brushes.Black, 50, 280);

                //URL行
                strBuf = "URL  : " + info.url;
                if (strBuf.Length > 70)
                {
                    strBuf = strBuf.Substring(0, 70);
                }
                drowBcImage.DrawString(strBuf, fTel, Brushes.Black, 50, 300);
                #endregion
            }
            finally
            {
                // Drawing resources are released even if a DrawString throws; the exception then
                // reaches the caller with img holding a partly drawn card.
                if (drowBcImage != null) drowBcImage.Dispose();
                if (fCompany != null) fCompany.Dispose();
                if (fNameCenter != null) fNameCenter.Dispose();
                if (fTel != null) fTel.Dispose();
                if (bsPen != null) bsPen.Dispose();
            }
            return img;
        }
        /// <summary>
        /// Returns false instead of throwing when drawing or saving fails, for example on a null
        /// front field or an unwritable path; the saved file is JPEG whatever the extension of
        /// savePath.
        /// </summary>
        public bool MakeBCImageFile(BcInfo info, string savePath)
        {
            bool returnValue = true;
            try
            {
                this.MakeBCImage(info);
                this.img.Save(savePath, ImageFormat.Jpeg);
            }
            catch
            {
                returnValue = false;
            }

            return returnValue;
        }

        public bool MakeBCImageFile(string savePath)
        {
            bool returnValue = true;
            try
            {
                this.MakeBCImage();
                this.img.Save(savePath, ImageFormat.Jpeg);
            }
            catch
            {
                returnValue = false;
            }

            return returnValue;
        }
    }
}
