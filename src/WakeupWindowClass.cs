using System.Diagnostics;
using BCTP.common;

namespace BCTP
{
    public  class WakeupWindowClass
    {
        /// <summary>
        /// Brings an already running copy of this same executable to the front, restoring it first
        /// if it is minimised. Returns false when no other copy is found.
        /// </summary>
        public bool WakeupWindow()
        {
            bool Fg;
            Process ExpProcess;
            //現在実行しているプロセスを取得する
            ExpProcess = Process.GetCurrentProcess();
            Process[] ps = Process.GetProcessesByName(ExpProcess.ProcessName);
            Process GetProcess = null;
            foreach (Process p in ps)
            {
                // Matching on the module path keeps a different program that shares the process
                // name from being chosen. A process this user cannot access (another user's, or
                // elevated) throws on MainModule and is skipped.
                try
                {
                    if ( p.Id != ExpProcess.Id  && p.MainModule.FileName == ExpProcess.MainModule.FileName)  
                    {
                        //同じ実行ファイルの別プロセスを見つける
                        GetProcess = p;
                        break;
                    }
                }
                catch (System.ComponentModel.Win32Exception)
                {
                }
            }

            if (GetProcess != null)
            {
                if (WindowsAPI.IsIconic(GetProcess.MainWindowHandle))
                {
                    WindowsAPI.ShowWindowAsync(GetProcess.MainWindowHandle, WindowsAPI.ShowWindowEnum.SW_RESTORE);
                }

                //ウィンドウをアクティブにする(表示)
                Fg = WindowsAPI.SetForegroundWindow(GetProcess.MainWindowHandle);
            }
            else
            {
                Fg = false;
            }
            return Fg;
        }
    }
}
