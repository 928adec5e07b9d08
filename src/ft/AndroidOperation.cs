/*
 * Builds a transfer folder for the Android target and hands it to FtUtil. TransferData recreates a
 * fixed folder under the system temp directory. It writes one XML document with a line per BcInfo
 * record, and puts each record's front and back images beside it under zero-padded numeric names.
 * BcImage draws a front image when a record has none, and BcImageOperation converts each image
 * before it is renamed with the image extension. Progress goes through the shared
 * BackgroundWorker: 0 to 80 for records, then FtUtil's values, then 100.
 */
using System.Text;
using System.IO;
using System.Collections.Generic;
using log4net;
using System.Reflection;
using System.Runtime.InteropServices;
using BCTP.common;
using BCTP.Properties;
using System;
using System.ComponentModel;

namespace BCTP.ft
{
    /// <summary>
    /// Android端末への転送処理クラス。
    /// </summary>
    class AndroidOperation
    {
        BackgroundWorker backgroundWorker;
        DoWorkEventArgs eventArgs;

        /** ファイル転送ユーティリティクラスのインスタンス */
        FtUtil ftUtil;

        /** ロガー */
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /** 名刺画像操作クラスのインスタンス */
        BcImageOperation bcImageOperation;

        /** 画像ファイル変換用DLL */
        [DllImport("ExpBitmap.dll")]
        static private extern int Tif2Bmp(string inFile, string outFile);

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="ftUtil">ファイル転送ユーティリティクラスのインスタンス</param>
        public AndroidOperation(BackgroundWorker backgroundWorker, DoWorkEventArgs eventArgs, FtUtil ftUtil)
        {
            // When the thread's UI culture is exactly ja-JP it is replaced by the neutral ja
            // culture, and any other culture is left as it is. Through FtTransfer.Start this is
            // the worker thread that then runs TransferData.
            System.Globalization.CultureInfo jaCultureInfo = System.Globalization.CultureInfo.GetCultureInfo("ja");
            System.Globalization.CultureInfo jaJPCultureInfo = System.Globalization.CultureInfo.GetCultureInfo("ja-JP");
            System.Globalization.CultureInfo curCultureInfo = System.Threading.Thread.CurrentThread.CurrentUICulture;
            if (curCultureInfo.Equals(jaJPCultureInfo))
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = jaCultureInfo;
            }
            this.backgroundWorker = backgroundWorker;
            this.eventArgs = eventArgs;
            this.ftUtil = ftUtil;
            bcImageOperation = new BcImageOperation();
        }
        
        /**
         * データを転送する。
         * @param xmlRecords 名刺情報レコードのリスト
         * @throws BcTransferException データ転送エラー発生時
         */
        public void TransferData(List<BcInfo> xmlRecords) 
        {
            Boolean imageFileExists = false;
            Boolean imageFileExists2 = false;
            BcImage bcImage = new BcImage();

            // XML出力用の文字コードを取得します
            Encoding sjisEnc = Encoding.GetEncoding(Resources.CharacterCode);

            // 一時作業ディレクトリを生成する
            var tmpPath = Path.GetTempPath();
            // The work folder is the temp directory plus Resources.AndroidBCHome. It is wiped and
            // recreated so that no files from an earlier run are copied along with this one.
            tmpPath += Resources.AndroidBCHome;
            logger.Debug(Resources.MessageGetDirectory + "(" + tmpPath + ")");
            if (Directory.Exists(tmpPath))
            {
                // BCHOME配下を一度すべて削除してから再度作成する
                Directory.Delete(tmpPath, true);
            }

            Directory.CreateDirectory(tmpPath);
            logger.Debug(Resources.MessageCreateDirectory + "(" + tmpPath + ")");

            // 一時作業ファイルがあったら削除する
            var xmlPath = tmpPath + Resources.AndroidXmlFileName;
            if (File.Exists(xmlPath))
            {
                File.Delete(xmlPath);
                logger.Debug(Resources.MessageDeleteFile + "(" + xmlPath + ")");
            }

            // 転送処理を実施
            try 
            {
                // XML作成準備
                StringBuilder xmlString = new StringBuilder();

                // XML先頭部タグセット
                xmlString.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                // The XML is built in memory and written only after every record is processed, so
                // a cancel returns before any XML file exists.
                xmlString.Append("<BCHOLDER>");

                // 表面画像と裏面画像をZero-PaddingしたIDのファイル名で同フォルダに格納する
                logger.Debug("==============================画像コピーの開始==================================================");

                // XMLファイルを出力
                int iIndex;
                for (iIndex = 0; iIndex < xmlRecords.Count; iIndex++)
                {
                    imageFileExists = false;
                    imageFileExists2 = false;

                    // Cancellation is checked once per record, before any work on it. Returning
                    // here leaves the work folder and the images made so far in place.
                    if (backgroundWorker.CancellationPending)
                    {
                        eventArgs.Cancel = true;
                        return;
                    }

                    // Record progress spans 0 to 80 percent. With 5 records, index 0 reports
                    // (1*80)/5 = 16 and index 4 reports 80; integer division rounds down.
                    backgroundWorker.ReportProgress(((iIndex + 1) * 80 / xmlRecords.Count));

                    // Each record adds one line from getXmlLine, given its zero-based index and
                    // the total count.
                    BcInfo line = xmlRecords[iIndex];
                    // XML出力
                    xmlString.Append(line.getXmlLine(iIndex, xmlRecords.Count));
                    xmlString.Append("\n");

                    // Front names are the index padded to four digits. The back uses index plus
                    // record count, so both sides share one folder without clashing: with 3
                    // records, record 1 gets 0001 for the front and 0004 for the back.
                    string ImagesFile = tmpPath + string.Format("{0:D4}", iIndex);
                    // 裏面用のIDは表面+登録件数としてセットする
                    string ImagesFile2 = tmpPath + string.Format("{0:D4}", iIndex + xmlRecords.Count);

                    // 原稿イメージがない場合はBC画像を作成する
                    imageFileExists = Util.CreateImageFile(line.imageFilePath, ImagesFile);
                    // When no source image could be provided, a card image is drawn from the
                    // record's data instead; the back side has no such fallback.
                    if (!imageFileExists)
                    {
                        imageFileExists = bcImage.MakeBCImageFile(line, ImagesFile);
                    }
                    imageFileExists2 = Util.CreateImageFile(line.imageFilePath2, ImagesFile2);

                    bcImageOperation.ConvBCImage(ImagesFile);
                    if (imageFileExists)
                    {
                        bcImageOperation.ConvBCImage(ImagesFile);
                        string cnvFile = ImagesFile + Resources.BCImageExtension;
                        // File.Move throws when the target exists, so an earlier file with the
                        // final name is deleted first.
                        if (File.Exists(cnvFile))
                        {
                            File.Delete(cnvFile);
                        }
                        File.Move(ImagesFile, cnvFile);
                    }

                    // 裏面画像が存在する場合は裏面画像も同様に実施する
                    if (imageFileExists2)
                    {
                        bcImageOperation.ConvBCImage(ImagesFile2);
                        string cnvFile = ImagesFile2 + Resources.BCImageExtension;
                        if (File.Exists(cnvFile))
                        {
                            File.Delete(cnvFile);
                        }
                        File.Move(ImagesFile2, cnvFile);
                    }
                    
                }

                // 名刺画像の保存処理終了
                logger.Debug("==================================================画像コピーの終了================================================");

                // XML終端部タグセット
                xmlString.Append("</BCHOLDER>");

                // 一時作業ディレクトリにXML出力
                File.AppendAllText(xmlPath, xmlString.ToString(), sjisEnc);

                // 転送処理開始
                logger.Debug("==================================================転送処理の開始===================================================");
                
                Boolean ret;
                // Copies the whole work folder to the destination held by FtUtil; false means
                // cancellation was seen there.
                ret = ftUtil.UploadFile(tmpPath);
                if (ret == false)
                {
                    eventArgs.Cancel = true;
                    return;
                }

                // 一時作業ディレクトリを削除
                Directory.Delete(tmpPath, true);
                // The work folder is deleted only after a successful copy, just before the final
                // 100 percent report.
                backgroundWorker.ReportProgress(100);

            }
            catch (Exception e)
            {
                // Every exception in the transfer, including a BcTransferException from FtUtil, is
                // rewrapped with code 200 and the not-connected and cancel messages.
                throw new BcTransferException(200, Resources.MessageAndroidUnconnect + "\n " + Resources.MessageCancel, e);
            }
        }
    }
}
