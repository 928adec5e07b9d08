using System.ComponentModel;

namespace BCTP.ft
{
    /// <summary>
    /// 名刺転送インターフェース。
    /// </summary>
    interface Transfer
    {
        /// <summary>
        /// 名刺転送開始
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        void Start(object sender, DoWorkEventArgs eventArgs);
    }
}
