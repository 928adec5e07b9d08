/*
 * Wraps FTP operations against one base URI using FtpWebRequest. Every request is set up the same
 * way: credentials from Resources, passive binary mode, no keep-alive and a 5000 ms timeout.
 * UploadFile streams a local file in 1 KB chunks, checks the shared BackgroundWorker for
 * cancellation before each chunk, and maps the bytes sent onto progress from 80 to 100. The other
 * request methods each send one command, log the server's status and close the response. Two
 * helpers check IP address text and whether the base URI points at the loopback address.
 */
using System;
using System.Net;
using System.Diagnostics;
using System.IO;
using log4net;
using System.Reflection;
using BCTP.Properties;
using System.ComponentModel;

namespace BCTP.ftp
{
    /// <summary>
    /// FTP処理クラス。
    /// </summary>
    class FtpUtil
    {
        /// <summary>
        /// Timeout in milliseconds applied to every request.
        /// </summary>
        public const int TIME_OUT = 5000;

        /** FTPスキーム */
        private Uri rootUri;

        /** ロガー */
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        BackgroundWorker backgroundWorker;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="rootUri">ベースとなるFTPスキーム</param>
        public FtpUtil(Uri rootUri, BackgroundWorker backgroundWorker)
        {
            // Paths given to the other methods are resolved against this base with standard
            // relative URI rules.
            this.rootUri = rootUri;
            this.backgroundWorker = backgroundWorker;
        }

        /**
         * ファイルをアップロードする。<br />
         * @param filePath アップロードするファイルのパス
         * @return boolean ファイルのアップロードに成功したらtrue、失敗したらfalse
         */
        public Boolean UploadFile(string filePath)
        {
            // An empty directory leaves the base URI unchanged, so the file is placed beside the
            // base path.
            return UploadFile("", filePath);
        }

        /**
         * ファイルをアップロードする。<br />
         * 転送先ディレクトリ以下のZIPファイルまでのパスを指定してアップロードしてください。<br />
         * @param uploadDirPath アップロード先のFTPスキーム
         * @param filePath アップロードするファイルのパス
         * @return boolean ファイルのアップロードに成功したらtrue、失敗したらfalse
         */
        public Boolean UploadFile(string uploadDirPath, string filePath)
        {
            FileStream fs = null;
            string fileName = Path.GetFileName(filePath);
            // Relative resolution replaces the last path segment unless the base ends in '/'. With
            // a base path of /up/ and filePath C:\tmp\data.zip, the target path is /up/data.zip;
            // only the file name of filePath is used.
            Uri dirUri = new Uri(rootUri, uploadDirPath);
            Uri uploadUri = new Uri(dirUri, fileName);
            FtpWebRequest ftpReq = (FtpWebRequest)System.Net.WebRequest.Create(uploadUri);
            ftpReq.Credentials = new NetworkCredential(Resources.UserName, Resources.Password);
            ftpReq.Method = WebRequestMethods.Ftp.UploadFile;
            ftpReq.KeepAlive = false;
            ftpReq.UseBinary = true;
            ftpReq.UsePassive = true;
            ftpReq.Timeout = TIME_OUT;
            // ZIPファイルをアップロード
            Stream reqStrm = null;
            Boolean completed = false;
            try
            {
                // Opening the request stream connects and sends the upload command, so connection
                // and login failures surface here as WebException.
                reqStrm = ftpReq.GetRequestStream();
                fs = new FileStream(filePath, FileMode.Open, System.IO.FileAccess.Read);
                byte[] contents = new byte[1024];
                // The length is read as an int and is used only for progress; the loop itself ends
                // when Read returns 0.
                int allLength = (int)new FileInfo(filePath).Length;
                int readLength = 0;

                int readSize;
                while (true)
                {
                    if (backgroundWorker.CancellationPending)
                    {
                        // Returning here still runs the finally block, which aborts the request
                        // because completed is false. Callers treat false as cancellation.
                        return false;
                    }

                    readSize = fs.Read(contents, 0, contents.Length);
                    if (readSize == 0) break;
                    reqStrm.Write(contents, 0, readSize);

                    readLength = readLength + readSize;

                    // A 2048-byte file reports 80 + 1024*20/2048 = 90 after the first chunk and
                    // 100 after the second.
                    backgroundWorker.ReportProgress(80 + (((readLength) * 20) / allLength));
                }
                completed = true;
            }
            finally
            {
                // On cancel or error the upload is aborted, so the server does not take the partial
                // file as sent, and no response is read that could hide the original exception.
                if (!completed)
                {
                    ftpReq.Abort();
                }
                if (reqStrm != null)
                {
                    try { reqStrm.Close(); }
                    catch { }
                }
                if (fs != null)
                {
                    try { fs.Close(); }
                    catch { }
                }

                // FTP通信ステータスをログへ記録する。
                if (completed)
                {
                    // The response is fetched only after the request stream is closed, which
                    // completes the upload. A server error at this point throws from the finally
                    // block.
                    FtpWebResponse FtpRes = (FtpWebResponse)ftpReq.GetResponse();
                    logger.Debug(FtpRes.StatusCode + ": " + FtpRes.StatusDescription);
                    FtpRes.Close();
                }
            }

            return true;
        }

        /**
         * FTPディレクトリを作成する。<br />
         * 作成するディレクトリの上位ディレクトリが存在しない場合は、FTP通信例外が発生する。<br />
         * @param dirPath 作成するディレクトリのパス（ベースとなるFTPスキームからの相対パス）
         */
        public void MakeDirectory(string dirPath)
        {
            FtpWebRequest ftpReq = (FtpWebRequest)System.Net.WebRequest.Create(new Uri(rootUri, dirPath));
            ftpReq.Credentials = new NetworkCredential(Resources.UserName, Resources.Password);
            ftpReq.Method = WebRequestMethods.Ftp.MakeDirectory;
            ftpReq.KeepAlive = false;
            ftpReq.UseBinary = true;
            ftpReq.UsePassive = true;
            ftpReq.Timeout = TIME_OUT;
            FtpWebResponse FtpRes = (FtpWebResponse)ftpReq.GetResponse();
            logger.Debug(FtpRes.StatusCode + ": " + FtpRes.StatusDescription);
            FtpRes.Close();
        }

        /**
         * FTPファイルを削除する。<br />
         * @param filePath 削除するファイルのパス
         */
        public void DeleteFile(string filePath)
        {
            // The delete and directory commands resolve their path against the base URI the same
            // way; a missing file makes GetResponse throw WebException.
            FtpWebRequest ftpReq = (FtpWebRequest)System.Net.WebRequest.Create(new Uri(rootUri, filePath));
            ftpReq.Credentials = new NetworkCredential(Resources.UserName, Resources.Password);
            ftpReq.Method = WebRequestMethods.Ftp.DeleteFile;
            ftpReq.KeepAlive = false;
            ftpReq.UseBinary = true;
            ftpReq.UsePassive = true;
            ftpReq.Timeout = TIME_OUT;
            FtpWebResponse FtpRes = (FtpWebResponse)ftpReq.GetResponse();
            logger.Debug(FtpRes.StatusCode + ": " + FtpRes.StatusDescription);
            FtpRes.Close();
        }

        /**
         * FTPディレクトリを削除する。<br />
         * 指定したディレクトリに格納物（ファイルやディレクトリ）がある場合はFTP通信例外が発生する。<br />
         * ディレクトリにFTP通信で削除できないファイルが存在した場合もFTP通信例外が発生する。<br />
         * FTP通信例外が発生すると、削除できなかったファイルだけが残りその他のファイルは削除された状態になる。<br />
         * @param dirPath 削除するディレクトリのパス
         */
        public void RemoveDirectory(string dirPath)
        {
            FtpWebRequest ftpReq = (FtpWebRequest)System.Net.WebRequest.Create(new Uri(rootUri, dirPath));
            ftpReq.Credentials = new NetworkCredential(Resources.UserName, Resources.Password);
            ftpReq.Method = WebRequestMethods.Ftp.RemoveDirectory;
            ftpReq.KeepAlive = false;
            ftpReq.UseBinary = true;
            ftpReq.UsePassive = true;
            ftpReq.Timeout = TIME_OUT;
            FtpWebResponse FtpRes = (FtpWebResponse)ftpReq.GetResponse();
            logger.Debug(FtpRes.StatusCode + ": " + FtpRes.StatusDescription);
            FtpRes.Close();
        }

        /**
         * FTPディレクトリの内容を一覧取得する。<br />
         */
        public void ListDirectory()
        {
            // Lists the base URI itself. The listing is not read: only the status is logged, and
            // any connection or login failure throws.
            FtpWebRequest ftpReq = (FtpWebRequest)System.Net.WebRequest.Create(rootUri);
            ftpReq.Credentials = new NetworkCredential(Resources.UserName, Resources.Password);
            ftpReq.Method = WebRequestMethods.Ftp.ListDirectory;
            ftpReq.KeepAlive = false;
            ftpReq.UseBinary = true;
            ftpReq.UsePassive = true;
            ftpReq.Timeout = TIME_OUT;

            FtpWebResponse FtpRes = (FtpWebResponse)ftpReq.GetResponse();
            logger.Debug(FtpRes.StatusCode + ": " + FtpRes.StatusDescription);
            FtpRes.Close();
        }

        /**
         * IPアドレスの書式をチェックする。
         */
        public static bool ValidateIPAddress(string str)
        {
            // "0.0.0.0" はIPアドレスの書式に合致するが、各オクテットが1以上でないのでNG
            if (str.Equals("0.0.0.0"))
            {
                return false;
            }

            IPAddress ipAddress;
            // TryParse also accepts IPv6 addresses. It reads an IPv4 address of fewer than four
            // parts as well ("192.168.1" as 192.168.0.1), so such input is refused here.
            return IPAddress.TryParse(str, out ipAddress)
                && (ipAddress.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork || str.Split('.').Length == 4);
        }

        /**
         * localhostのIPアドレスか否かチェックする。
        */
        public bool IsLocalHost()
        {
            return rootUri.AbsoluteUri.Contains("127.0.0.1");
        }
    }
}
