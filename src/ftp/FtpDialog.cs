/*
 * Shows a fixed-size dialog that sends a list of BcInfo records in one of two ways: by FTP to the
 * IPv4 address typed into four boxes, or, when the Destination setting is Android, into a folder
 * the user picks. The dialog can also write the same records as a zip archive to a chosen folder.
 * Each job runs on its own BackgroundWorker: a button handler checks the input and starts the
 * worker, DoWork calls the transfer object or CompressData, ProgressChanged moves the progress
 * bar, and RunWorkerCompleted re-enables the controls, shows the outcome and stores it in
 * ErrorCode, which the caller reads through GetErrorCode. The last typed address is kept in a
 * static field, so it reappears when a later dialog opens in the same process. Key handlers on the
 * address boxes filter characters and move focus between the boxes.
 */
using BCTP.common;
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using log4net;
using System.Reflection;

namespace BCTP.ftp
{
    /// <summary>
    /// Both jobs read the csvRecords list given to the constructor. The transfer job reads it
    /// through the transfer object it is handed, and the zip job reads it directly on the worker
    /// thread.
    /// </summary>
    public class FtpDialog : Form
    {
        #region メンバ変数関連

        /// <summary>
        /// The logger is named after the declaring type, found through reflection, and is shared by
        /// all instances. Only the two completion handlers write to it, logging errors with their
        /// stack traces and logging successful finishes.
        /// </summary>
        private static readonly log4net.ILog logger =
            log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        #region コンポーネント
        private ProgressBar progressBar;
        private Label ipLabel;
        private Button transferButton;
        private Button closeButton;
        /// <summary>
        /// Runs the FTP or folder transfer. The designer turns on progress reporting and
        /// cancellation and wires DoWork. ProgressChanged and RunWorkerCompleted are wired in the
        /// constructor.
        /// </summary>
        private BackgroundWorker backgroundWorker;
        private Label Version;
        private System.Windows.Forms.TextBox txtIp1;
        private Label lblperiod1;
        private System.Windows.Forms.TextBox txtIp2;
        private System.Windows.Forms.TextBox txtIp3;
        private System.Windows.Forms.TextBox txtIp4;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button saveButton;
        private FolderBrowserDialog folderBrowserDialog1;
        /// <summary>
        /// Runs CompressData. As with the transfer worker, only DoWork is wired in the designer;
        /// the other two handlers are added in the constructor.
        /// </summary>
        private System.ComponentModel.BackgroundWorker backgroundZipWorker;
        #endregion
        
        /// <summary> 終了コード </summary>
        private int ErrorCode = 0;
        
        /// <summary>最終IPアドレス入力値</summary>
        private static String inputIpAddress = "";

        /// <summary>最終入力された保存パス</summary>
        private static String selectZipSavePath = "";

        /// <summary>ファイル転送実装クラス </summary>
        private Transfer transfer;

        /// <summary>csvレコードStringリスト</summary>
        private List<BcInfo> csvRecords;

        /// <summary>
        /// A new instance is created at the start of every CompressData call. It is set back to
        /// null right after a successful close, so the finally block there closes it only when the
        /// normal path did not get that far.
        /// </summary>
        private ZipUtil zipUtil = null;

        /// <summary>
        /// Created fresh on every CompressData call. This object builds a front image from the
        /// record data when no image can be pulled from the record's image file.
        /// </summary>
        private BcImage bcImage = null;
        private BcImageOperation bcImageOperation = null;

        #region Dispose
        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Windows フォーム デザイナ サポートに必要なメソッドです。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FtpDialog));
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.ipLabel = new System.Windows.Forms.Label();
            this.transferButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.Version = new System.Windows.Forms.Label();
            this.txtIp1 = new System.Windows.Forms.TextBox();
            this.lblperiod1 = new System.Windows.Forms.Label();
            this.txtIp2 = new System.Windows.Forms.TextBox();
            this.txtIp3 = new System.Windows.Forms.TextBox();
            this.txtIp4 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.saveButton = new System.Windows.Forms.Button();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.backgroundZipWorker = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            resources.ApplyResources(this.progressBar, "progressBar");
            this.progressBar.Name = "progressBar";
            // 
            // ipLabel
            // 
            resources.ApplyResources(this.ipLabel, "ipLabel");
            this.ipLabel.Name = "ipLabel";
            // 
            // transferButton
            // 
            resources.ApplyResources(this.transferButton, "transferButton");
            this.transferButton.Name = "transferButton";
            this.transferButton.UseVisualStyleBackColor = true;
            this.transferButton.Click += new System.EventHandler(this.transferButton_Click);
            // 
            // closeButton
            // 
            resources.ApplyResources(this.closeButton, "closeButton");
            this.closeButton.Name = "closeButton";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.WorkerReportsProgress = true;
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
            // 
            // Version
            // 
            resources.ApplyResources(this.Version, "Version");
            this.Version.Name = "Version";
            // 
            // txtIp1
            // 
            resources.ApplyResources(this.txtIp1, "txtIp1");
            this.txtIp1.Name = "txtIp1";
            // 
            // lblperiod1
            // 
            resources.ApplyResources(this.lblperiod1, "lblperiod1");
            this.lblperiod1.Name = "lblperiod1";
            // 
            // txtIp2
            // 
            resources.ApplyResources(this.txtIp2, "txtIp2");
            this.txtIp2.Name = "txtIp2";
            // 
            // txtIp3
            // 
            resources.ApplyResources(this.txtIp3, "txtIp3");
            this.txtIp3.Name = "txtIp3";
            // 
            // txtIp4
            // 
            resources.ApplyResources(this.txtIp4, "txtIp4");
            this.txtIp4.Name = "txtIp4";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // saveButton
            // 
            this.saveButton.CausesValidation = false;
            resources.ApplyResources(this.saveButton, "saveButton");
            this.saveButton.Name = "saveButton";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // folderBrowserDialog1
            // 
            resources.ApplyResources(this.folderBrowserDialog1, "folderBrowserDialog1");
            this.folderBrowserDialog1.ShowNewFolderButton = false;
            // 
            // backgroundZipWorker
            // 
            this.backgroundZipWorker.WorkerReportsProgress = true;
            this.backgroundZipWorker.WorkerSupportsCancellation = true;
            this.backgroundZipWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundZipWorker_DoWork);
            // 
            // FtpDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(242)))));
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.txtIp4);
            this.Controls.Add(this.txtIp3);
            this.Controls.Add(this.txtIp2);
            this.Controls.Add(this.lblperiod1);
            this.Controls.Add(this.txtIp1);
            this.Controls.Add(this.Version);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.transferButton);
            this.Controls.Add(this.ipLabel);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FtpDialog";
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FtpDialog_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region FtpDialog
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="csvRecords">csvレコードリスト</param>
        public FtpDialog(List<BcInfo> csvRecords)
        {
            // When the UI culture is exactly ja-JP, it is replaced by the neutral ja culture. This
            // changes the current thread's culture, not just this form's.
            System.Globalization.CultureInfo jaCultureInfo = System.Globalization.CultureInfo.GetCultureInfo("ja");
            System.Globalization.CultureInfo jaJPCultureInfo = System.Globalization.CultureInfo.GetCultureInfo("ja-JP");
            System.Globalization.CultureInfo curCultureInfo = System.Threading.Thread.CurrentThread.CurrentUICulture;
            if (curCultureInfo.Equals(jaJPCultureInfo))
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = jaCultureInfo;
            }
            // This must run after the culture switch above, because ComponentResourceManager picks
            // the localized texts and layout for the thread's UI culture at the time
            // ApplyResources is called.
            InitializeComponent();

            this.csvRecords = csvRecords;
            // Only DoWork is wired in the designer. Progress and completion handlers for both
            // workers are attached here, once per dialog instance.
            this.backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(this.backgroundWorker_ProgressChanged);
            this.backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
            this.backgroundZipWorker.ProgressChanged += new ProgressChangedEventHandler(this.backgroundZipWorker_ProgressChanged);
            this.backgroundZipWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundZipWorker_RunWorkerCompleted);

            //IP初期表示
            SplitAndSetIpText(FtpDialog.inputIpAddress);
            System.Diagnostics.FileVersionInfo ver = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            Version.Text = "Ver." + ver.FileMajorPart.ToString() + "." + ver.FileMinorPart.ToString() + "." + ver.FileBuildPart.ToString();
            //IPテキストボックスイベントセット
            IpTextboxSetting();
            // Focus goes to the first address box, so typing starts there; the key handlers then
            // move on through the other boxes.
            txtIp1.Focus();
        }

        #region EventMethods
        #region Button

        /// <summary>
        /// 転送ボタンclick
        /// </summary>
        private void transferButton_Click(object sender, EventArgs e)
        {
            // 転送中にClickした場合はキャンセル
            if (this.backgroundWorker.IsBusy)
            {
                // While a transfer runs, this button acts as a cancel button. It is disabled so
                // cancel cannot be asked for twice, and RunWorkerCompleted turns it back on.
                // BackgroundWorker cancellation is cooperative: CancelAsync only sets
                // CancellationPending, and the work stops only if the transfer checks that flag.
                this.transferButton.Enabled = false;
                this.saveButton.Enabled = false;
                this.backgroundWorker.CancelAsync();
                return;
            }

            // Android端末へは選択したフォルダにコピーする。件数・IP・Pingのチェックは行わない。
            if (BCTP.Properties.Settings.Default.Destination == Destination.Android)
            {
                // An empty string means the folder dialog was closed without a choice, so nothing
                // starts.
                String devicePath = SelectSavePath();
                if (devicePath == "")
                {
                    return;
                }
                // The folder path goes to the copy helper, and the record list goes to the
                // transfer object. The same backgroundWorker is passed to both, so that they can
                // report progress and see cancellation.
                BCTP.ft.FtUtil ftUtil = new BCTP.ft.FtUtil(devicePath, this.backgroundWorker);
                this.transfer = new BCTP.ft.FtTransfer(csvRecords, this.backgroundWorker, ftUtil);
                StartTransfer();
                return;
            }

            // 最大送信数チェック
            if (BCTP.Properties.Settings.Default.MaxTransferCountToiPhone < csvRecords.Count)
            {
                // The count limit comes from user settings. The limit value is added to the end of
                // the warning text, and no address check or ping is done when the list is too
                // long.
                MessageBox.Show(BCTP.Properties.Resources.ErrDataTooManyToiPhone +
                        BCTP.Properties.Settings.Default.MaxTransferCountToiPhone,
                        BCTP.Properties.Resources.TitleWarning,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The four boxes are joined with dots, so empty boxes give strings like "192.168..5".
            // The validator below then decides whether that is acceptable.
            string ipAddress = this.MakeIpAddressStr();
            string port = BCTP.Properties.Resources.Port;
           
            if (!FtpUtil.ValidateIPAddress(ipAddress))
            {
                //IPアドレスエラーメッセージ
                MessageBox.Show(BCTP.Properties.Resources.MessageIpError,
                   BCTP.Properties.Resources.TitleConfirm, MessageBoxButtons.OK,
                   MessageBoxIcon.Question);
                return;
            }

            // Ping.Send is synchronous, so the UI thread waits here until a reply arrives or the
            // ping times out. The Ping object is disposed before its reply is inspected; the reply
            // remains a separate object.
            System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
            System.Net.NetworkInformation.PingReply pingReply = ping.Send(ipAddress);
            ping.Dispose();

            if (!pingReply.Status.Equals(IPStatus.Success))
            {
                //Pingエラーメッセージ
                MessageBox.Show(BCTP.Properties.Resources.MessagePingFail,
                    BCTP.Properties.Resources.TitleConfirm, MessageBoxButtons.OK,
                    MessageBoxIcon.Question);
                return;
            }

            Uri uri = new Uri("ftp://" + ipAddress + ":" + port + "/");
            FtpUtil ftpUtil = new FtpUtil(uri, this.backgroundWorker);

            this.transfer = new FtpTransfer(csvRecords, this.backgroundWorker, ftpUtil);
            StartTransfer();
        }

        /// <summary>
        /// 転送開始 (転送中は転送ボタンがキャンセルになる)
        /// </summary>
        private void StartTransfer()
        {
            // The bar is reset so that a run after a cancelled or failed one starts from zero.
            this.progressBar.Value = 0;

            //メッセージ変更
            this.transferButton.Text = BCTP.Properties.Resources.MessageEndTrans;
            // Save and the address boxes are locked during the transfer. The close button stays
            // enabled; FtpDialog_FormClosing guards against closing while a worker is busy.
            this.saveButton.Enabled = false;
            ChangeIpTextEnabled(false);

            // 送信開始
            this.backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// 閉じるボタンclick
        /// </summary>
        private void closeButton_Click(object sender, EventArgs e)
        {
            // -1 marks a close by the user. Completion handlers overwrite this code whenever a
            // worker finishes.
            ErrorCode = -1;
            Close();
        }

        /// <summary>
        /// 画像ファイル送信実行
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs eventArgs)
        {
            try
            {
                // The transfer object runs on the worker thread, with the worker as sender and the
                // event args it can use to set Cancel. Any exception thrown here reaches
                // backgroundWorker_RunWorkerCompleted as eventArgs.Error instead of being raised
                // on the UI thread.
                this.transfer.Start(sender, eventArgs);
            }
            catch (BcTransferException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                // Exceptions that are not already BcTransferException are wrapped with code 999,
                // keeping the original as the inner exception.
                throw new BcTransferException(999, e.Message, e);
            }
        }

        private void backgroundWorker_ProgressChanged(object sender,
            ProgressChangedEventArgs eventArgs)
        {
            // ProgressChanged is raised on the UI thread, so the bar can be set directly here.
            // ProgressBar.Value throws for values outside Minimum..Maximum, so reported values
            // have to stay within the bar's range.
            progressBar.Value = eventArgs.ProgressPercentage;
        }
        private void backgroundZipWorker_ProgressChanged(object sender,
            ProgressChangedEventArgs eventArgs)
        {
            progressBar.Value = eventArgs.ProgressPercentage;
        }

        /// <summary>
        /// zip書き出し終了後のイベント
        /// <remarks>
        /// 画面のボタンを有効にする
        /// 終了メッセージを表示
        /// </remarks>
        /// </summary>
        private void backgroundZipWorker_RunWorkerCompleted(object sender,
            RunWorkerCompletedEventArgs eventArgs)
        {
            // The zip job never changes the transfer button's text, so only the enabled states are
            // restored. The address boxes are turned back on here even though saveButton_Click
            // does not disable them.
            transferButton.Enabled = true;
            saveButton.Enabled = true;
            closeButton.Enabled = true;
            ChangeIpTextEnabled(true);

            //キャンセル時
            if (eventArgs.Cancelled)
            {
                progressBar.Value = 0;
                MessageBox.Show(BCTP.Properties.Resources.MessageCancel,
                    BCTP.Properties.Resources.TitleConfirm,
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                // The exit codes are: -1 for cancelled, a BcTransferException's own code (400 for
                // failures inside CompressData), 999 for any other exception, and 0 for success.
                ErrorCode = -1;
            }

            //例外が発生した時
            else if (eventArgs.Error != null)
            {
                if (eventArgs.Error is BcTransferException)
                {
                    progressBar.Value = 0;
                    BcTransferException e = (BcTransferException)eventArgs.Error;
                    MessageBox.Show(BCTP.Properties.Resources.MessageErrorCode +
                        e.ErrorCode + "\n" + e.Message,
                        BCTP.Properties.Resources.TitleConfirm,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // The exception's code becomes the dialog's exit code, so the caller can tell
                    // failure kinds apart through GetErrorCode.
                    ErrorCode = e.ErrorCode;
                    logger.Error(e.Message);
                    logger.Error(e.StackTrace);
                    logger.Error(BCTP.Properties.Resources.MessageErrorCode + ErrorCode);
                }
                else
                {
                    progressBar.Value = 0;
                    System.Exception e = eventArgs.Error;
                    MessageBox.Show(e.Message,
                        BCTP.Properties.Resources.TitleConfirm,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Any other exception type is reported with the fixed code 999.
                    ErrorCode = 999;
                    logger.Error(e.Message);
                    logger.Error(e.StackTrace);
                    logger.Error(BCTP.Properties.Resources.MessageErrorCode + ErrorCode);
                }
            }

            //正常終了時
            else
            {
                MessageBox.Show(BCTP.Properties.Resources.MessageSaveSuccess,
                    BCTP.Properties.Resources.TitleConfirm,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // On success the dialog closes itself. The worker is no longer busy inside this
                // handler, so FtpDialog_FormClosing lets the close go through.
                ErrorCode = 0;
                logger.Info(BCTP.Properties.Resources.MessageSaveSuccess);
                logger.Info(BCTP.Properties.Resources.MessageErrorCode + ErrorCode);

                //ダイアログを閉じる
                Close();
            }
        }

        /// <summary>
        /// ftp送信終了後のイベント
        /// <remarks>
        /// 画面のボタンを有効にする
        /// 終了メッセージを表示
        /// </remarks>
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(object sender,
            RunWorkerCompletedEventArgs eventArgs)
        {
            // The button text is set back from the stop text that StartTransfer set. This is the
            // only difference from the zip completion handler.
            this.transferButton.Enabled = true;
            this.saveButton.Enabled = true;
            this.closeButton.Enabled = true;
            //メッセージ復旧
            this.transferButton.Text = BCTP.Properties.Resources.MessageStartTrans;
            ChangeIpTextEnabled(true);
            

            //キャンセル時
            if (eventArgs.Cancelled)
            {
                progressBar.Value = 0;
                MessageBox.Show(BCTP.Properties.Resources.MessageEndedTrans,
                    BCTP.Properties.Resources.TitleConfirm,
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                // A cancelled transfer records -1, the same code used when the close button is
                // pressed.
                ErrorCode = -1;
            }

            //例外が発生した時
            else if (eventArgs.Error != null)
            {
                if (eventArgs.Error is BcTransferException)
                {
                    progressBar.Value = 0;
                    BcTransferException e = (BcTransferException)eventArgs.Error;
                    MessageBox.Show(BCTP.Properties.Resources.MessageErrorCode +
                        e.ErrorCode + "\n" + e.Message,
                        BCTP.Properties.Resources.TitleConfirm,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // This branch is taken for exceptions wrapped in backgroundWorker_DoWork as
                    // well as for BcTransferException thrown by the transfer itself.
                    ErrorCode = e.ErrorCode;
                    logger.Error(e.Message);
                    logger.Error(e.StackTrace);
                    logger.Error(BCTP.Properties.Resources.MessageErrorCode + ErrorCode);
                }
                else
                {
                    progressBar.Value = 0;
                    System.Exception e = eventArgs.Error;
                    MessageBox.Show(e.Message,
                        BCTP.Properties.Resources.TitleConfirm,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    ErrorCode = 999;
                    logger.Error(e.Message);
                    logger.Error(e.StackTrace);
                    logger.Error(BCTP.Properties.Resources.MessageErrorCode + ErrorCode);
                }
            }

            //正常終了時
            else
            {
                // The success message is shown before the dialog closes, with ErrorCode left at 0.
                MessageBox.Show(BCTP.Properties.Resources.MessageFinishedTrans,
                    BCTP.Properties.Resources.TitleConfirm,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                ErrorCode = 0;
                logger.Info(BCTP.Properties.Resources.MessageFinishedTrans);
                logger.Info(BCTP.Properties.Resources.MessageErrorCode + ErrorCode);

                //ダイアログを閉じる
                Close();
            }
        }

        /// <summary>
        /// 終了時イベント
        /// </summary>
        private void FtpDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // When the message box returns OK while a worker runs, the close is cancelled. The two
            // checks are separate, so if both workers are busy the user sees the message twice.
            if (backgroundWorker.IsBusy)
            {
                if (MessageBox.Show(BCTP.Properties.Resources.MessageExitError,
                    BCTP.Properties.Resources.TitleConfirm,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Question) == DialogResult.OK)
                {
                    e.Cancel = true;
                }
            }

            // The zip worker is checked in the same way as the transfer worker above.
            if (backgroundZipWorker.IsBusy)
            {
                if (MessageBox.Show(BCTP.Properties.Resources.MessageExitError,
                BCTP.Properties.Resources.TitleConfirm,
                MessageBoxButtons.OK,
                MessageBoxIcon.Question) == DialogResult.OK)
                {
                    e.Cancel = true;
                }
            }
            //IP関連の保存
            FtpDialog.inputIpAddress = this.MakeIpAddressStr();
        }
        #endregion

        /// <summary>
        /// 終了コード取得
        /// </summary>
        public int GetErrorCode()
        {
            // Read this after the dialog has closed: the value is -1, 0, 999 or an exception's own
            // code, as set by the close button and the completion handlers.
            return this.ErrorCode;
        }
        #endregion
        #endregion

        #region IpTextbox
        /// <summary>
        /// The four KeyPress wrappers and the four KeyDown wrappers below are the same; each passes
        /// the event to the shared handler, which uses the sender and its Name to tell the boxes
        /// apart.
        /// </summary>
        private void txtIp1_KeyPress(object sender, KeyPressEventArgs e)
        {
            ipTextboxKeyPress(sender, e);
        }
        private void txtIp2_KeyPress(object sender, KeyPressEventArgs e)
        {
            ipTextboxKeyPress(sender, e);
        }
        private void txtIp3_KeyPress(object sender, KeyPressEventArgs e)
        {
            ipTextboxKeyPress(sender, e);
        }
        private void txtIp4_KeyPress(object sender, KeyPressEventArgs e)
        {
            ipTextboxKeyPress(sender, e);
        }

        private void txtIp1_KeyDown(object sender, KeyEventArgs e)
        {
            ipTextboxKeyDown(sender, e);
        }

        private void txtIp2_KeyDown(object sender, KeyEventArgs e)
        {
            ipTextboxKeyDown(sender, e);
        }

        private void txtIp3_KeyDown(object sender, KeyEventArgs e)
        {
            ipTextboxKeyDown(sender, e);
        }

        private void txtIp4_KeyDown(object sender, KeyEventArgs e)
        {
            ipTextboxKeyDown(sender, e);
        }

        private void ipTextboxKeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                // Only digits, '.' and backspace (char 8) get through; any other character is
                // marked handled and never reaches the box.
                if ((e.KeyChar < '0' || e.KeyChar > '9') && e.KeyChar != '.' && e.KeyChar != (char)8)
                {
                    e.Handled = true;
                    return;
                }

                System.Windows.Forms.TextBox sendText = (System.Windows.Forms.TextBox)sender;
                //タブ入力
                if (e.KeyChar == '.')
                {
                    // '.' moves focus on only when the current box already holds text. The dot
                    // itself is always swallowed, so boxes never contain one.
                    if (sendText.Text.Length > 0)
                    {
                        base.SelectNextControl(this.ActiveControl, true, true, true, true);
                    }
                    e.Handled = true;
                    return;
                }
                //BS入力
                if (e.KeyChar == (char)8)
                {
                    // Backspace in an empty box other than the first moves focus back and removes
                    // the last character of the box it lands on. For example, with an empty third
                    // box and "168" in the second, the second box becomes "16" with the caret at
                    // its end.
                    if (sendText.Text.Length == 0 && sendText.Name != "txtIp1")
                    {
                        base.SelectNextControl(this.ActiveControl, false, true, true, true);
                        // The control reached through SelectNextControl is cast to TextBox. If it
                        // is some other control, the cast throws and the catch block swallows the
                        // key.
                        System.Windows.Forms.TextBox des = (System.Windows.Forms.TextBox)this.ActiveControl;
                        int len = des.Text.Length;
                        if (len > 0)
                        {
                            des.Text = des.Text.Remove(len - 1, 1);
                            des.SelectionStart = des.Text.Length;
                        }
                    }
                }
                else
                {
                    if (e.KeyChar >= '0' && e.KeyChar <= '9')
                    {
                        // Text length minus selected text is the length the box will have before
                        // the new digit goes in. When two characters would remain, focus moves to
                        // the next box and its whole text length is selected. The digit is not
                        // marked handled, so it is still processed as typed.
                        if (sendText.Text.Length - sendText.SelectedText.Length >= 2 && sendText.Name != "txtIp4")
                        {
                            base.SelectNextControl(this.ActiveControl, true, true, true, true);
                            System.Windows.Forms.TextBox des = (System.Windows.Forms.TextBox)this.ActiveControl;
                            des.SelectionLength = des.Text.Length;
                        }
                    }
                }
            }
            catch
            {
                // Any exception here, such as a failed TextBox cast, only swallows the key; it
                // never reaches the form.
                e.Handled = true;
            }
            finally
            {
                //何もしない
            }
        }

        private void ipTextboxKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Writes the Tab key value and the pressed key code to standard output for every
                // key down.
                Console.WriteLine(BCTP.Properties.Resources.MessageTabkeyValue);
                Console.WriteLine((int)System.Windows.Forms.Keys.Tab);
                Console.WriteLine(BCTP.Properties.Resources.MessageKeyValue);
                Console.WriteLine(e.KeyCode);
                System.Windows.Forms.TextBox sendText = (System.Windows.Forms.TextBox)sender;
                switch (e.KeyCode)
                {
                    case System.Windows.Forms.Keys.Left:
                        // Left at caret position 0 moves to the previous control, and Right at the
                        // end of the text moves to the next one. The first box has no previous
                        // stop and the fourth has no next stop. In both cases the arrow key is not
                        // marked handled.
                        if (sendText.SelectionStart == 0 && sendText.Name != "txtIp1")
                        {
                            base.SelectNextControl(this.ActiveControl, false, true, true, true);
                        }
                        break;
                    case System.Windows.Forms.Keys.Right:
                        if (sendText.SelectionStart == sendText.Text.Length && sendText.Name != "txtIp4")
                        {
                            base.SelectNextControl(this.ActiveControl, true, true, true, true);
                        }
                        break;
                }
            }
            catch
            {
                e.Handled = true;
            }
            finally
            {
                //何もしない
            }
        }

        /// <summary>
        /// Handlers are attached here, not in the designer. Calling this more than once would
        /// attach every handler again and run each key twice.
        /// </summary>
        private void IpTextboxSetting()
        {
            //イベント割当
            this.txtIp1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtIp1_KeyPress);
            this.txtIp2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtIp2_KeyPress);
            this.txtIp3.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtIp3_KeyPress);
            this.txtIp4.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtIp4_KeyPress);
            this.txtIp1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtIp1_KeyDown);
            this.txtIp2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtIp2_KeyDown);
            this.txtIp3.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtIp3_KeyDown);
            this.txtIp4.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtIp4_KeyDown);

            // Three characters per box is enough for each part of an address from 0 to 255. Larger
            // values such as 999 can still be typed; whether they pass is left to
            // FtpUtil.ValidateIPAddress.
            this.txtIp1.MaxLength = 3;
            this.txtIp2.MaxLength = 3;
            this.txtIp3.MaxLength = 3;
            this.txtIp4.MaxLength = 3;
        }

        /// <summary>
        /// IPアドレスを . 区切りでテキストボックスに分配する。
        /// </summary>
        /// <param name="strIpAddress">IPアドレス文字列</param>
        private void SplitAndSetIpText(String strIpAddress)
        {
            // The empty string is the static field's start value before any dialog has closed, so
            // the boxes then stay blank.
            if (strIpAddress == "")
            {
                return;
            }

            // Saved values always contain three dots and so split into four parts. For example,
            // "192.168..5" fills the third box with an empty string.
            string[] strarray = strIpAddress.Split('.');
            txtIp1.Text = strarray[0].Trim();
            txtIp2.Text = strarray[1].Trim();
            txtIp3.Text = strarray[2].Trim();
            txtIp4.Text = strarray[3].Trim();
        }

        /// <summary>
        /// IPアドレステキストボックス使用可モード作成
        /// </summary>
        /// <param name="mode">true:使用可 false::使用不可</param>
        private void ChangeIpTextEnabled(bool mode)
        {
            // Used to lock the boxes while a transfer runs and to unlock them in both completion
            // handlers.
            txtIp1.Enabled = mode;
            txtIp2.Enabled = mode;
            txtIp3.Enabled = mode;
            txtIp4.Enabled = mode;
        }

        #endregion

        #region 保存関連
        /// <summary>
        /// IPアドレステキストボックスの入力値を結合しIPアドレス文字列を取得
        /// </summary>
        /// <returns>IPアドレス文字列</returns>
        private String MakeIpAddressStr() {
            // Each box is trimmed and joined with dots. Empty boxes are kept as empty parts
            // instead of being dropped.
            return txtIp1.Text.Trim() + "." + txtIp2.Text.Trim() + "." + txtIp3.Text.Trim() + "." + txtIp4.Text.Trim();
        }

        /// <summary>
        /// folderBrowserDialog表示
        /// 保存先フォルダの作成
        /// </summary>
        /// <returns>作成フォルダのパス名</returns>
        private String SelectSavePath()
        {
            String savePath = "";
            // The returned path always ends with the directory separator, because the callers
            // build file names by plain concatenation. The empty string returned on cancel is the
            // caller's sign to stop.
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                savePath = folderBrowserDialog1.SelectedPath;
                // A path ending in the separator ("\" on Windows, "/" under Mono) is a drive root,
                // so a "BCHolder" subfolder is used: "C:\" becomes "C:\BCHolder\". Any other folder
                // is used as is: "D:\Cards" becomes "D:\Cards\". Cancelling the dialog returns "",
                // which the caller treats as no save.
                if (savePath.Substring(savePath.Length - 1).Equals(Path.DirectorySeparatorChar.ToString()))
                {
                    savePath = savePath + "BCHolder" + Path.DirectorySeparatorChar;
                }
                else
                {
                    savePath = savePath + Path.DirectorySeparatorChar;
                        
                }
                // A missing folder is created at this point. Any exception from CreateDirectory is
                // thrown into the button handler that called this method.
                if (!Directory.Exists(savePath)) {
                    Directory.CreateDirectory(savePath);
                }
            }
            return savePath;
        }

        /// <summary>
        /// 指定パスにデータを書き出し、zip圧縮を行います。
        /// </summary>
        private void CompressData(String strSavePath)
        {
            // Runs on the zip worker thread. It builds a CSV line and one or two image files per
            // record inside the save folder, adds each image to the archive and deletes it, then
            // adds the CSV file to the archive and deletes that too.
            zipUtil = new ZipUtil();
            bcImage = new BcImage();
            bcImageOperation = new BcImageOperation();

            bool bSaveSuccess_Image1 = false;   //表画像の保存
            bool bSaveSuccess_Image2 = false;   //裏画像の保存

            // The encoding name and both file names come from resources. strSavePath ends with a
            // separator, so plain concatenation builds valid paths.
            Encoding enc = System.Text.Encoding.GetEncoding(BCTP.Properties.Resources.CharacterCode);
            string fromCsvFile = strSavePath + BCTP.Properties.Resources.iPhoneCsvFileName;
            string zipFile = strSavePath + BCTP.Properties.Resources.ZipFileName;

            // csv/zip削除
            if (File.Exists(fromCsvFile))
            {
                // The CSV is written with AppendAllText, so an old file has to be removed first,
                // or its lines would stay in front of the new ones. The old zip is removed so that
                // no earlier archive remains under that name.
                File.Delete(fromCsvFile);
            }
            if (File.Exists(zipFile))
            {
                File.Delete(zipFile);
            }
            try
            {
                zipUtil.open(zipFile);
                StringBuilder sb = new StringBuilder();
                for (int idx = 0; idx < csvRecords.Count; idx++)
                {
                    bSaveSuccess_Image1 = false;
                    bSaveSuccess_Image2 = false;

                    // Progress is the number of records done times 100 divided by the count, using
                    // integer division. With 3 records it reports 33, 66 and 100. An empty list
                    // skips the loop, so there is no division by zero.
                    this.backgroundZipWorker.ReportProgress((idx + 1) * 100 / csvRecords.Count);

                    //csvレコードの取得
                    BcInfo info = csvRecords[idx];
                    // CSV lines are joined with "\n" and have no newline after the last one. Each
                    // record receives its own index.
                    sb.Append(info.getCsvLine(idx));
                    if (idx != csvRecords.Count - 1)
                    {
                        sb.Append("\n");
                    }

                    //画像から表画像を保存する
                    String image1 = strSavePath + String.Format("{0:D4}", idx);                    
                    String image2 = strSavePath + String.Format("{0:D4}_b", idx);
                    
                    // The front image is first taken from the record's image file. If that fails,
                    // it is generated from the record data, so every record gets a front image.
                    bSaveSuccess_Image1 = Util.CreateImageFile(info.imageFilePath, image1);   //bcからのbmp抽出を試みます。
                    if (!bSaveSuccess_Image1)
                    {
                        bcImage.MakeBCImageFile(info, image1);    //イメージから生成します。
                    }

                    // The back image is optional: it is written to the archive only when this
                    // extraction succeeds.
                    bSaveSuccess_Image2 = Util.CreateImageFile(info.imageFilePath2, image2);

                    //表画像の書き出し
                    bcImageOperation.ConvBCImage(image1);

                    // The converted file gets the extension from resources. An existing file with
                    // that name is deleted first, because File.Move throws when the target already
                    // exists.
                    string dstFileName = image1 + BCTP.Properties.Resources.BCImageExtension;
                    if (File.Exists(dstFileName)) File.Delete(dstFileName);
                    File.Move(image1, dstFileName);
                    image1 = dstFileName;

                    // The image goes into the archive's "images/" folder, and the loose file is
                    // deleted once it has been added.
                    zipUtil.compressFile("images/", image1);
                    File.Delete(image1);

                    // 裏画像があれば書き出す。
                    if (bSaveSuccess_Image2)
                    {
                        //BCイメージの書き出し
                        bcImageOperation.ConvBCImage(image2);
                        dstFileName = image2 + BCTP.Properties.Resources.BCImageExtension;
                        if (File.Exists(dstFileName)) File.Delete(dstFileName);
                        File.Move(image2, dstFileName);
                        image2 = dstFileName;

                        zipUtil.compressFile("images/", image2);
                        File.Delete(image2);
                    }
                }

                // csvファイルの追加
                File.AppendAllText(fromCsvFile, sb.ToString(), enc);
                zipUtil.compressFile(fromCsvFile);

                // zipファイルの書き出し
                zipUtil.close();
                // Setting the field to null stops the finally block from closing the archive a
                // second time.
                zipUtil = null;
                
                //元csvは必要ないので削除しておく
                this.backgroundZipWorker.ReportProgress(100);
                File.Delete(fromCsvFile);
                this.backgroundZipWorker.ReportProgress(0);                    
            }
            catch (Exception e)
            {
                // Every failure is wrapped with code 400 and the save-failed message, with the
                // cause kept as the inner exception. Files already written to the folder are left
                // in place.
                throw new BcTransferException(400, BCTP.Properties.Resources.MessageSaveFail, e);
            }
            finally
            {
                // On failure the archive is still closed here, so the zip file is not left open.
                if (zipUtil != null) { 
                    zipUtil.close();
                    zipUtil = null;
                }
            }
        }

        /// <summary>
        /// 保存ボタンclick
        /// </summary>
        private void saveButton_Click(object sender, EventArgs e)
        {
            // 通信中にClickした場合はmessage
            if (this.backgroundWorker.IsBusy)
            {
                // During a transfer the message box returns OK and saving is refused. The zip-busy
                // check below then stops a second save from starting while one is still running.
                if (MessageBox.Show(BCTP.Properties.Resources.MessageTransferRunning,
                    BCTP.Properties.Resources.TitleConfirm,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Question) == DialogResult.OK)
                {
                    return;
                }
            }

            if (this.backgroundZipWorker.IsBusy)
            {
                return;
            }

            // コントロールの無効化
            transferButton.Enabled = false;
            saveButton.Enabled = false;
            closeButton.Enabled = false;

            //folderBrowserDialog表示
            //保存先フォルダ作成
            String savePath = SelectSavePath();
            if (savePath != "") {
                // The path is passed to the worker through this field, because RunWorkerAsync is
                // started here without an argument.
                selectZipSavePath = savePath;
                this.backgroundZipWorker.RunWorkerAsync();
            }
            else
            {
               transferButton.Enabled = true;
               saveButton.Enabled = true;
               closeButton.Enabled = true;
            }                        
        }

        /// <summary>
        /// Zip書き出し実処理
        /// </summary>
        private void backgroundZipWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Any exception from CompressData reaches backgroundZipWorker_RunWorkerCompleted as
            // eventArgs.Error.
            CompressData(selectZipSavePath);
        }

        #endregion         
    }
}
