/*
 * Delivers a prepared local folder by copying it into a configured destination directory; no
 * network is involved. UploadFile checks for cancellation once, reports fixed progress of 87 and
 * 93 percent, and then calls CopyDirectory. CopyDirectory recreates the source tree under the
 * destination and overwrites same-named files. Any failure during the copy is raised as a
 * BcTransferException with code 600.
 */
using System.IO;
using log4net;
using System.Reflection;
using BCTP.Properties;
using BCTP.common;
using System;
using System.ComponentModel;

namespace BCTP.ft
{
    /// <summary>
    /// ファイル転送処理クラス。
    /// </summary>
    class FtUtil
    {
        public const int TIME_OUT = 5000;
        /** ロガー */
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private BackgroundWorker backgroundWorker;
        /// <summary>
        /// Destination directory used by the one-argument UploadFile.
        /// </summary>
        private string uploadDirPath;
        
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="uploadDirPath">転送先ディレクトリのパス</param>
        public FtUtil(string uploadDirPath, BackgroundWorker backgroundWorker)
        {
            this.uploadDirPath = uploadDirPath;
            this.backgroundWorker = backgroundWorker;
        }

        /**
         * ファイルをアップロードする。<br />
         * @param filePath アップロードするファイルのパス
         * @return boolean ファイルのアップロードに成功したらtrue、失敗したらfalse
         */
        public Boolean UploadFile(string filePath)
        {
            return UploadFile(uploadDirPath, filePath);
        }

        /**
         * ディレクトリをコピーする。<br />
         * @param uploadDirPath コピー先のディレクトリのパス
         * @param filePath コピーするディレクトリのパス
         * @return boolean コピーに成功したらtrue、キャンセルされたらfalse
         */
        public Boolean UploadFile(string uploadDirPath, string filePath)
        {
            // 転送処理を実施
            try 
            {
                // Cancellation is checked only here, before copying starts; once CopyDirectory
                // runs it either finishes or throws.
                if (backgroundWorker.CancellationPending)
                {
                    return false;
                }
                backgroundWorker.ReportProgress(87);

                // 転送処理実行してもらう
                backgroundWorker.ReportProgress(93);
                // The contents of filePath go straight into uploadDirPath, not into a subfolder
                // named after filePath.
                CopyDirectory(filePath, uploadDirPath, true);
            }
            catch (Exception e)
            {
                // Exceptions from the copy, such as access or missing-path errors, become code 600
                // with a fixed message.
                throw new BcTransferException(600, "処理がキャンセルされました。", e);
            }

            return true;
        }
        
        /// <summary>
        /// ディレクトリ内ファイルコピー処理
        /// </summary>
        /// <param name="stSourcePath">元フォルダパス</param>
        /// <param name="stDestPath">出力先フォルダパス</param>
        /// <param name="bOverwrite">上書きするか（常に上書きする）</param>
        public static void CopyDirectory(string stSourcePath, string stDestPath, bool bOverwrite)
        {
            //コピー先のディレクトリがなければ作成する
            if (!Directory.Exists(stDestPath))
            {
                Directory.CreateDirectory(stDestPath);
            }

            // The source folder's attributes, such as read-only or hidden, are set on the
            // destination folder. A missing source throws here, before any file is copied.
            File.SetAttributes(stDestPath, File.GetAttributes(stSourcePath));

            bOverwrite = true;
            if (bOverwrite == true)
            {
                // Files directly inside the source are copied with overwrite, so a file left in
                // the destination by an earlier run is replaced by the new one of the same name.
                foreach (string stFileName in Directory.GetFiles(stSourcePath))
                {
                    string stDestFileName = Path.Combine(stDestPath, Path.GetFileName(stFileName));
                    File.Copy(stFileName, stDestFileName, true);
                }
            }
            else
            {
                foreach (string stFileName in Directory.GetFiles(stSourcePath))
                {
                    string stDestFileName = Path.Combine(stDestPath, Path.GetFileName(stFileName));
                    if (!File.Exists(stDestFileName))
                    {
                        File.Copy(stFileName, stDestFileName, false);
                    }
                }
            }

            // Subfolders are handled recursively, each mapped to a folder of the same name under
            // the destination: a source holding sub\a yields dest\sub\a.
            foreach (string stDirPath in Directory.GetDirectories(stSourcePath))
            {
                string stDestDirPath = Path.Combine(stDestPath, Path.GetFileName(stDirPath));
                //再帰を使用して、ディレクトリをコピーする
                CopyDirectory(stDirPath, stDestDirPath, bOverwrite);
            }
        }
    }
}
