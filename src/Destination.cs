namespace BCTP
{
    /// <summary>
    /// 転送先種別
    /// </summary>
    enum Destination
    {
        /** iPhone */
        iPhone,
        /** Android */
        Android
    }
}
