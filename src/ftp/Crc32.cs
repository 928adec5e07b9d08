/*
 * Computes the CRC-32 that ZIP entries carry. The 256-entry table is built once, when the class is
 * initialised, and Compute folds each byte through it. Only static members are usable, since the
 * private constructor blocks instances.
 */
namespace BCTP.ftp
{
    /// <summary>
    /// CRC-32計算クラス (ZIPと同じ多項式 0xEDB88320)。
    /// </summary>
    class Crc32
    {
        /** 1バイトごとの剰余テーブル */
        private static readonly uint[] table = CreateTable();

        private Crc32()
        {
        }

        private static uint[] CreateTable()
        {
            uint[] result = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = ((c & 1) != 0) ? (0xEDB88320 ^ (c >> 1)) : (c >> 1);
                }
                result[n] = c;
            }
            return result;
        }

        /**
         * バイト列のCRC-32を計算する。<br />
         * @param buffer 対象のバイト列
         * @return CRC-32 ("123456789" は 0xCBF43926)
         */
        public static uint Compute(byte[] buffer)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in buffer)
            {
                crc = table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            // Starting at all ones and inverting at the end both belong to the standard CRC-32, so
            // an empty buffer gives 0.
            return crc ^ 0xFFFFFFFF;
        }
    }
}
