/*
 * Adapts the iPhone transfer to a BackgroundWorker. Start fits the DoWork signature and builds a
 * new iPhoneOperation for each run, passing it the worker, that run's event arguments and the
 * FtpUtil, then transfers the stored records.
 */
using System.Collections.Generic;
using BCTP.common;
using System.ComponentModel;

namespace BCTP.ftp
{
    /// <summary>
    /// FTP送受信処理クラス。
    /// </summary>
    class FtpTransfer : Transfer
    {
        BackgroundWorker backgroundWorker;
        FtpUtil ftpUtil;

        /** 名刺情報レコードのリスト */
        private List<BcInfo> csvRecords = null;

        /// <summary>
        /// 外部アクセサ。
        /// </summary>
        /// <param name="csvRecords">名刺情報レコードのリスト</param>
        /// <param name="backgroundWorker">バックグラウンドワーカー</param>
        /// <param name="ftpUtil">FTPユーティリティ</param>
        public FtpTransfer(List<BcInfo> csvRecords, BackgroundWorker backgroundWorker, FtpUtil ftpUtil)
        {
            this.csvRecords = csvRecords;
            this.backgroundWorker = backgroundWorker;
            this.ftpUtil = ftpUtil;
        }

        /// <summary>
        /// Exceptions from TransferData are not caught here and leave Start unchanged.
        /// </summary>
        public void Start(object sender, DoWorkEventArgs eventArgs)
        {
            // 転送処理を開始する。
            iPhoneOperation iphoneOperation = new iPhoneOperation(backgroundWorker, eventArgs, ftpUtil);
            iphoneOperation.TransferData(csvRecords);
        }
    }
}
