namespace BCTP
{
    /// <summary>
    /// 名刺情報状態
    /// </summary>
    enum DataState
    {
        /** 選択 */
        Selected,
        /** 未選択 */
        Deselect,
        /** 反転 */
        Inversion
    }
}
