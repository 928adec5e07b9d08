/*
 * Starts the program and turns its outcome into the process exit code. When
 * WakeupWindowClass.WakeupWindow reports an earlier running copy, it ends at once with 0.
 * Otherwise BcConsole reads the arguments; in console mode the value that Start returns becomes
 * the exit code. Any exception goes to WriteError, which reports it and returns its code.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using BCTP.common;
using BCTP.console;
using BCTP.Properties;
using log4net;

[assembly: log4net.Config.XmlConfigurator(Watch = false)]

namespace BCTP
{
    /// <summary>
    /// アプリケーションの開始クラス。
    /// </summary>
    static class Program
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// 引数があればCSVの名刺を転送して終了コードを返し、なければバージョン画面を表示します。
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // 起動済みの同じプログラムがあれば前面に出して終了する
            if (new WakeupWindowClass().WakeupWindow())
            {
                return 0;
            }

            BcConsole console = new BcConsole(args);
            if (console.IsConsoleMode())
            {
                try
                {
                    return console.Start();
                }
                catch (BcTransferException e)
                {
                    // The exception carries the code to return, such as 100 for -csv given with no
                    // value, so a caller of the command line can tell faults apart.
                    return WriteError(e.ErrorCode, e);
                }
                catch (Exception e)
                {
                    // BcTransferException以外はFtpDialogと同じく999
                    return WriteError(999, e);
                }
            }

            Application.Run(new FormVersion());
            return 0;
        }

        /// <summary>
        /// エラーコードとメッセージを標準エラー出力とログに書き出す。
        /// </summary>
        /// <returns>エラーコード</returns>
        private static int WriteError(int errorCode, Exception e)
        {
            // For example, code 300 gives the resource prefix, then 300, a newline and the
            // exception's message.
            string message = Resources.MessageErrorCode + errorCode + "\n" + e.Message;
            Console.Error.WriteLine(message);
            logger.Error(message, e);
            return errorCode;
        }
    }
}
