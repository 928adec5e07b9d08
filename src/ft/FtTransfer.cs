/*
 * Adapts the Android transfer to a BackgroundWorker. Start, whose signature fits DoWork, creates a
 * fresh AndroidOperation for each run with that run's event arguments and passes it the stored
 * records.
 */
using System.Collections.Generic;
using System.ComponentModel;
using BCTP.common;

namespace BCTP.ft
{
    /// <summary>
    /// ファイル転送処理クラス。FtpDialogからはBCTP.ftp.Transferとして使われる。
    /// </summary>
    class FtTransfer : Transfer, BCTP.ftp.Transfer
    {
        BackgroundWorker backgroundWorker;
        FtUtil ftUtil;

        /** 名刺情報レコードのリスト */
        private List<BcInfo> csvRecords = null;

        /// <summary>
        /// 外部アクセサ。
        /// </summary>
        /// <param name="csvRecords">名刺情報レコードのリスト</param>
        /// <param name="backgroundWorker">バックグラウンドワーカー</param>
        /// <param name="ftUtil">ファイル転送ユーティリティ</param>
        public FtTransfer(List<BcInfo> csvRecords, BackgroundWorker backgroundWorker, FtUtil ftUtil)
        {
            this.csvRecords = csvRecords;
            this.backgroundWorker = backgroundWorker;
            this.ftUtil = ftUtil;
        }

        /// <summary>
        /// This single Start satisfies both the ft and the ftp Transfer interfaces, so a caller
        /// holding either type runs the same Android transfer.
        /// </summary>
        public void Start(object sender, DoWorkEventArgs eventArgs)
        {
            // 転送処理を開始する。
            AndroidOperation androidOperation = new AndroidOperation(backgroundWorker, eventArgs, ftUtil);
            androidOperation.TransferData(csvRecords);
        }
    }
}
