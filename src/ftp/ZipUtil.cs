/*
 * Writes a zip archive with Java-style stream classes. open creates the output file, compressFile
 * and compressFolder add entries, and close flushes and ends the archive. Entries are stored
 * uncompressed: each file is read fully into memory so that its size and CRC are known before the
 * entry starts.
 */
using java.io;
using java.util.zip;
using System;

namespace BCTP.ftp
{
    /// <summary>
    /// ZIP処理クラス。
    /// </summary>
    class ZipUtil
    {
        /// <summary>
        /// Null until open is called; adding entries before that throws NullReferenceException.
        /// </summary>
        private ZipOutputStream zos = null;

        /**
         * コンストラクタ。<br />
         */
        public ZipUtil()
        {
        }

        /**
         * ZIPファイルを開く。<br />
         * @param zipFileName ZIPファイル名
         */
        public void open(String zipFileName)
        {
            zos = new ZipOutputStream(new BufferedOutputStream(new FileOutputStream(zipFileName)));
        }

        /**
         * フォルダを圧縮する。<br />
         * @param folderPath 圧縮するフォルダのパス
         */
        public void compressFolder(String folderPath)
        {
            compressFolder("", folderPath);
        }

        /**
         * フォルダを圧縮する。<br />
         * @param zipFolderName ZIP内のフォルダ名
         * @param folderPath 圧縮するフォルダのパス
         */
        public void compressFolder(String zipFolderName, String folderPath)
        {
            File file = new File(folderPath);
            if (file.isDirectory())
            {
                File[] ary = file.listFiles();
                for (int index = 0; index < ary.Length; index++)
                {
                    // Only the folder's own files are added, under zipFolderName plus the folder's
                    // name; subfolders are passed on but skipped by compressFile.
                    // compressFolder("", C:\t\img) adds img/a.png for C:\t\img\a.png.
                    compressFile(zipFolderName + file.getName() + "/", ary[index].getAbsolutePath());
                }
            }
        }

        /**
         * ファイルを圧縮する。<br />
         * @param filePath 圧縮するファイルのパス
         */
        public void compressFile(String filePath)
        {
            compressFile("", filePath);
        }

        /**
         * ファイルを圧縮する。<br />
         * @param zipFolderName ZIP内のフォルダ名
         * @param filePath 圧縮するファイルのパス
         */
        public void compressFile(String zipFolderName, String filePath)
        {
            File file = new File(filePath);
            if (!file.isDirectory())
            {
                ZipEntry entry = new ZipEntry(zipFolderName + file.getName());

                System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                Byte[] buffer = new Byte[fs.Length];
                sbyte[] SignedByte = new sbyte[fs.Length];
                fs.Read(buffer, 0, buffer.Length);
                fs.Close();

                // A stored entry must carry its size and CRC before putNextEntry, so both are set
                // from the buffered bytes first.
                zos.setMethod(ZipEntry.STORED);
                entry.setSize(buffer.Length);
                entry.setCrc(Crc32.Compute(buffer));
                zos.putNextEntry(entry);

                // The Java write method takes signed bytes, so each byte is reinterpreted with the
                // same bit pattern: 200 becomes -56.
                for(int i = 0; i < buffer.Length; i++)
                {
                    SignedByte[i] = (sbyte)buffer[i];
                }

                zos.write(SignedByte, 0, buffer.Length);
                zos.closeEntry();
            }
        }

        /**
         * ZIPファイルを閉じる。<br />
         */
        public void close()
        {
            // Flush and close errors are swallowed, so close never throws.
            if (zos != null)
            {
                try { zos.flush(); }
                catch { }
                try { zos.close(); }
                catch { }
            }
        }
    }
}
