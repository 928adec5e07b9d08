// Stand-in for the Visual J# library's java.io (no registry serves it): only the members that
// ZipUtil calls, over System.IO.
using System.IO;

namespace java.io
{
    /// <summary>
    /// ファイルまたはフォルダのパス。
    /// </summary>
    public class File
    {
        private readonly string path;

        public File(string path)
        {
            this.path = path;
        }

        public bool isDirectory()
        {
            return Directory.Exists(path);
        }

        /** フォルダ直下のファイルとフォルダ。フォルダでなければ null (Java と同じ) */
        public File[] listFiles()
        {
            if (!isDirectory())
            {
                return null;
            }
            string[] names = Directory.GetFileSystemEntries(path);
            File[] files = new File[names.Length];
            for (int index = 0; index < names.Length; index++)
            {
                files[index] = new File(names[index]);
            }
            return files;
        }

        public string getName()
        {
            // Path.GetFileName gives an empty name for a path ending in a separator, unlike
            // java.io.File, which drops the trailing separator and returns the last name.
            return Path.GetFileName(path);
        }

        public string getAbsolutePath()
        {
            return Path.GetFullPath(path);
        }
    }

    /// <summary>
    /// バイト出力ストリーム。派生クラスが書き込み先の Stream を渡す。
    /// </summary>
    public abstract class OutputStream
    {
        internal readonly Stream stream;

        protected OutputStream(Stream stream)
        {
            this.stream = stream;
        }
    }

    public class FileOutputStream : OutputStream
    {
        /** 既存のファイルは上書きされる */
        public FileOutputStream(string name)
            : base(new FileStream(name, FileMode.Create, FileAccess.Write))
        {
        }
    }

    public class BufferedOutputStream : OutputStream
    {
        public BufferedOutputStream(OutputStream output)
            : base(new BufferedStream(output.stream))
        {
        }
    }
}
