using System;
using System.Runtime.InteropServices;

namespace BCTP.common
{
    /// <summary>
    /// Windows API (user32.dll) の呼び出し定義。
    /// </summary>
    class WindowsAPI
    {
        /// <summary>
        /// ShowWindowAsync に渡す表示状態
        /// </summary>
        public enum ShowWindowEnum
        {
            /** 最小化・最大化されたウィンドウを元の位置とサイズに戻す */
            SW_RESTORE = 9
        }

        /** ウィンドウが最小化されているか */
        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        /** ウィンドウの表示状態を非同期に変更する */
        [DllImport("user32.dll")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, ShowWindowEnum nCmdShow);

        /** ウィンドウを前面に出してアクティブにする */
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
