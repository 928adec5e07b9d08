/*
 * Pixel widths and heights for displayed card areas and transfer images.
 */
namespace BCTP.common
{
    // 画像サイズ
    enum BCSize
    {
        // 表示用名刺領域
        viewBCWidth = 546,
        viewBCHeight = 330,
        
        // 転送用画像領域
        transferBCWidth    = 251,
        transferBCHeight    = 416,
    }

}
