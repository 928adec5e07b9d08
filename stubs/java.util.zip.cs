// Stand-in for the Visual J# library's java.util.zip (no registry serves it): only the members
// that ZipUtil calls; SharpZipLib writes the zip.
using System;
using java.io;
using ICSharpCode.SharpZipLib.Zip;

namespace java.util.zip
{
    /// <summary>
    /// ZIPエントリ。
    /// </summary>
    public class ZipEntry
    {
        /** 無圧縮 (ZIP形式の圧縮方式番号と同じ値) */
        public const int STORED = 0;

        internal readonly ICSharpCode.SharpZipLib.Zip.ZipEntry entry;

        public ZipEntry(string name)
        {
            entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(name);
        }

        public void setSize(long size)
        {
            entry.Size = size;
        }

        public void setCrc(long crc)
        {
            entry.Crc = crc;
        }
    }

    /// <summary>
    /// ZIP出力ストリーム。close で下位のストリームも閉じる。
    /// </summary>
    public class ZipOutputStream
    {
        private readonly ICSharpCode.SharpZipLib.Zip.ZipOutputStream zip;

        /** 圧縮方式。Java と同じく既定は DEFLATED (8) */
        private int method = 8;

        public ZipOutputStream(OutputStream output)
        {
            zip = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(output.stream);
        }

        public void setMethod(int method)
        {
            this.method = method;
        }

        public void putNextEntry(ZipEntry zipEntry)
        {
            zipEntry.entry.CompressionMethod = (CompressionMethod)method;
            zip.PutNextEntry(zipEntry.entry);
        }

        /** Java の byte は符号付きなので sbyte で受け取り、ビットを変えずに byte に写す */
        public void write(sbyte[] buffer, int offset, int length)
        {
            byte[] bytes = new byte[length];
            Buffer.BlockCopy(buffer, offset, bytes, 0, length);
            zip.Write(bytes, 0, length);
        }

        public void closeEntry()
        {
            zip.CloseEntry();
        }

        public void flush()
        {
            zip.Flush();
        }

        public void close()
        {
            zip.Close();
        }
    }
}
