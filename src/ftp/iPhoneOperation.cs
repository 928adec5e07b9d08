/*
 * Packs card records into a zip and sends it to an iPhone over FTP. TransferData writes one image
 * per card side in the system temp directory, converts and renames it, adds it under images/ in
 * the zip and then deletes it. The CSV built from all records goes in at the zip root. A state
 * number tracks the phase, so a WebException during the connection check is reported as code 200
 * and any other as 300. When the FTP base is the loopback address, the connection check and upload
 * are skipped and the zip stays in the temp directory.
 */
using System.Text;
using System.IO;
using System.Collections.Generic;
using log4net;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using BCTP.common;
using BCTP.Properties;
using System;
using System.ComponentModel;

namespace BCTP.ftp
{
    /// <summary>
    /// iPhone端末への転送処理クラス。
    /// </summary>
    class iPhoneOperation
    {
        BackgroundWorker backgroundWorker;
        DoWorkEventArgs eventArgs;

        /** FTPユーティリティクラスのインスタンス */
        FtpUtil ftpUtil;
        /// <summary>
        /// TransferData closes and nulls this writer, so each instance of this class supports only
        /// one TransferData call.
        /// </summary>
        ZipUtil zipUtil;

        /** ロガー */
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /** 名刺画像クラスのインスタンス */
        BcImage bcImage;

        /** 名刺画像操作クラスのインスタンス */
        BcImageOperation bcImageOperation;

        /** 画像ファイル変換用DLL */
        [DllImport("ExpBitmap.dll")]
        static private extern int Tif2Bmp(string inFile, string outFile);

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="ftpUtil">FTPユーティリティクラスのインスタンス</param>
        public iPhoneOperation(BackgroundWorker backgroundWorker, DoWorkEventArgs eventArgs, FtpUtil ftpUtil)
        {
            // As in AndroidOperation, a ja-JP UI culture on the constructing thread is switched to
            // neutral ja.
            System.Globalization.CultureInfo jaCultureInfo = System.Globalization.CultureInfo.GetCultureInfo("ja");
            System.Globalization.CultureInfo jaJPCultureInfo = System.Globalization.CultureInfo.GetCultureInfo("ja-JP");
            System.Globalization.CultureInfo curCultureInfo = System.Threading.Thread.CurrentThread.CurrentUICulture;
            if (curCultureInfo.Equals(jaJPCultureInfo))
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = jaCultureInfo;
            }
            this.backgroundWorker = backgroundWorker;
            this.eventArgs = eventArgs;
            this.ftpUtil = ftpUtil;
            zipUtil = new ZipUtil();
            bcImage = new BcImage();
            bcImageOperation = new BcImageOperation();
        }
        
        /**
         * データを転送する。
         * @param csvRecords 名刺情報レコードのリスト
         * @throws BcTransferException データ転送エラー発生時
         */
        public void TransferData(List<BcInfo> csvRecords) 
        {
            Boolean imageFileExists = false;
            Boolean imageFileExists2 = false;

            // Phase: 1 setup, 2 building the zip, 3 connection check, 4 upload; only the catch
            // block reads it.
            int state = 1;

            // CSV出力用の文字コードを取得します
            Encoding sjisEnc = Encoding.GetEncoding(Resources.CharacterCode);

            // 一時作業ディレクトリを生成する
            var tmpPath = Path.GetTempPath();
            // Files go straight into the temp directory, not a subfolder, so only the fixed CSV
            // and zip names are cleared beforehand.
            logger.Debug(Resources.MessageGetDirectory + "(" + tmpPath + ")");
            if (!Directory.Exists(tmpPath))
            {
                Directory.CreateDirectory(tmpPath);
                logger.Debug(Resources.MessageCreateDirectory + "(" + tmpPath + ")");
            }

            // 一時作業ファイルがあったら削除する
            var csvPath = tmpPath + Resources.iPhoneCsvFileName;
            if (File.Exists(csvPath))
            {
                File.Delete(csvPath);
                logger.Debug(Resources.MessageDeleteCSV + "(" + csvPath + ")");
            }
            var sendFile = tmpPath + Resources.ZipFileName;
            if (File.Exists(sendFile))
            {
                File.Delete(sendFile);
                logger.Debug(Resources.MessageDeleteFile + "(" + sendFile + ")");
            }

            state = 2;
            try
            {
                // ZIPファイルを作成する
                zipUtil.open(sendFile);

                // CSV出力用StringBuilderを準備
                StringBuilder csvString = new StringBuilder();

                // CSVファイルを出力
                for (int index = 0; index < csvRecords.Count; index++)
                {
                    imageFileExists = false;
                    imageFileExists2 = false;

                    if (backgroundWorker.CancellationPending)
                    {
                        eventArgs.Cancel = true;
                        return;
                    }

                    // Same 0 to 80 progress split as the Android transfer; 4 records report 20,
                    // 40, 60 and 80.
                    backgroundWorker.ReportProgress(((index + 1) * 80 / csvRecords.Count));

                    BcInfo line = csvRecords[index];

                    // CSV出力
                    csvString.Append(line.getCsvLine(index));
                    // Lines are joined with \n and the last line has none, so 2 records give
                    // line0\nline1.
                    if (index != csvRecords.Count - 1)
                    {
                        csvString.Append("\n");
                    }

                    // 画像ファイル生成
                    // 原稿イメージを元に保存用画像ファイルに名刺画像を作成する。
                    string imageFile = tmpPath + string.Format("{0:D4}", index);
                    // The back image uses the same four digits plus _b, so index 7 gives 0007 and
                    // 0007_b.
                    string imageFile2 = tmpPath + string.Format("{0:D4}_b", index);

                    // 原稿イメージがない場合はBC画像を作成する
                    imageFileExists = Util.CreateImageFile(line.imageFilePath, imageFile);
                    if (!imageFileExists)
                    {
                        bcImage.MakeBCImageFile(line, imageFile);
                    }
                    imageFileExists2 = Util.CreateImageFile(line.imageFilePath2, imageFile2);


                    // BC画像からZIP用のencodeデータファイルを作成する
                    bcImageOperation.ConvBCImage(imageFile);

                    // ExpListを使用した画像ファイル出力対応の為、拡張子を後から付与
                    string cnvFile = imageFile + Resources.BCImageExtension;
                    // A leftover file with the final name is removed first, since File.Move throws
                    // when the target exists.
                    if (File.Exists(cnvFile))
                    {
                        File.Delete(cnvFile);
                    }
                    File.Move(imageFile, cnvFile);

                    // 保存用画像データを追加
                    imageFile = cnvFile;
                    // The file goes into the zip under images/ with its own name and is then
                    // deleted, so only the zip keeps it.
                    zipUtil.compressFile("images/", imageFile);
                    // 一時ファイル削除
                    File.Delete(imageFile);

                    // 裏面画像が存在する場合は裏面画像も同様に実施する
                    if (imageFileExists2)
                    {
                        bcImageOperation.ConvBCImage(imageFile2);
                        string cnvFile2 = imageFile2 + Resources.BCImageExtension;
                        if (File.Exists(cnvFile2))
                        {
                            File.Delete(cnvFile2);
                        }
                        File.Move(imageFile2, cnvFile2);

                        imageFile2 = cnvFile2;
                        zipUtil.compressFile("images/", imageFile2);
                        // 一時ファイル削除
                        File.Delete(imageFile2);
                    }
                }
                // 一時作業ディレクトリにCSV出力
                File.AppendAllText(csvPath, csvString.ToString(), sjisEnc);

                // ZIPファイルにCSVを圧縮する
                zipUtil.compressFile(csvPath);

                //  ZIPファイルを閉じる
                zipUtil.close();
                // Nulling the field tells the finally block that the zip is already closed.
                zipUtil = null;

                // ZIPファイルにCSV圧縮後、CSVファイルを削除する
                File.Delete(csvPath);

                // 接続チェック
                state = 3;
                // Running ListDirectory in phase 3 makes an unreachable server or a bad login fail
                // here as code 200, not as a transfer failure.
                if (!ftpUtil.IsLocalHost())
                {
                    ftpUtil.ListDirectory();
                }

                // 転送実行
                state = 4;
                if (!ftpUtil.IsLocalHost())
                {
                    Boolean ret;
                    // UploadFile returns false only on cancellation; its progress runs from 80 to
                    // 100.
                    ret = ftpUtil.UploadFile(sendFile);
                    if (ret == false)
                    {
                        eventArgs.Cancel = true;
                        return;
                    }
                }
                backgroundWorker.ReportProgress(100);

            }
            catch (WebException e)
            {
                // Only WebException is translated: phase 3 becomes code 200 with the not-connected
                // message and every other phase becomes 300. Other exception types, such as file
                // errors while building the zip, pass through unwrapped.
                if (state == 3)
                {
                    throw new BcTransferException(200, Resources.MessageIphoneUnconnect, e);
                }
                throw new BcTransferException(300, Resources.MessageTransferFail, e);

            }
            finally
            {
                // On cancel or error the zip is closed here; on success it was already closed and
                // nulled.
                if (zipUtil != null)
                {
                    zipUtil.close();
                    zipUtil = null;
                }

                // The zip is removed after every non-local run, including failed or cancelled
                // ones; for a loopback target it stays in the temp directory.
                if (!ftpUtil.IsLocalHost())
                {
                    File.Delete(sendFile);
                }
            }
        }

        /**
         * iPhone内の使用データを全削除する。
         * @throws WebException FTP通信エラー発生時
         */
        private void iPhoneDataAllDelete()
        {
            // Deletes the zip file name on the FTP server; a WebException, such as for a missing
            // file, is ignored.
            try
            {
                var zipFileName = Resources.ZipFileName;
                ftpUtil.DeleteFile(zipFileName);
                logger.Debug(Resources.MessageDeleteiPhoneFile + "(" + zipFileName + ")");
            }
            catch (WebException e)
            {
                return;
            }
        }
    }
}
