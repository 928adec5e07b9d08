using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BCTP.common;
using BCTP.console;
using BCTP.ftp;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BCTP.Tests
{
    /// <summary>
    /// Card scans, CSV files and the checks on what the transfers write, shared by the tests.
    /// </summary>
    static class Cards
    {
        public static readonly Encoding ShiftJis = Encoding.GetEncoding("Shift_JIS");

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "bctp-test-" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Three cards with scans in a new folder: a JPEG front with a back, a TIFF front, and a
        /// front that is not an image (the card is then drawn from its text).
        /// </summary>
        public static List<BcInfo> Three(string folder)
        {
            WriteScan(folder + "front.jpg", Color.LightBlue, ImageFormat.Jpeg);
            WriteScan(folder + "back.jpg", Color.Pink, ImageFormat.Jpeg);
            WriteScan(folder + "scan.tif", Color.Yellow, ImageFormat.Tiff);
            File.WriteAllText(folder + "unreadable.jpg", "not an image");
            return new List<BcInfo> {
                Card("山田 太郎", folder + "front.jpg", folder + "back.jpg"),
                Card("Jane \"JJ\" Doe", folder + "scan.tif", ""),
                Card("John Smith", folder + "unreadable.jpg", "") };
        }

        public static void WriteScan(string path, Color color, ImageFormat format)
        {
            using (Bitmap bitmap = new Bitmap(546, 330))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(color);
                }
                bitmap.Save(path, format);
            }
        }

        /// <summary>A card as BcConsole fills it from a 16-column row.</summary>
        static BcInfo Card(string name, string front, string back)
        {
            return new BcInfo {
                name = name, namePro = "カナ", company = "Example & Co.", companyPro = "", department = "Sales",
                post = "Manager", address1 = "1-2-3 Example-cho", address2 = "Tokyo", tel1 = "03-1234-5678",
                tel2 = "", tel3 = "090-1234-5678", email = "card@example.com", url = "https://example.com/",
                updateDate = "2026/12/01", imageFilePath = front, imageFilePath2 = back };
        }

        /// <summary>
        /// The zip of the three cards, as it goes to the iPhone or into the saved folder.
        /// </summary>
        public static void AssertZip(string zipPath)
        {
            using (ZipFile zip = new ZipFile(zipPath))
            {
                Assert.True(zip.TestArchive(true), "a CRC or a header of the zip is wrong");
                ZipEntry[] entries = zip.Cast<ZipEntry>().ToArray();
                Assert.Equal(new[] { "images/0000.jpg", "images/0000_b.jpg", "images/0001.jpg", "images/0002.jpg", "bcholder.csv" },
                    entries.Select(e => e.Name));
                Assert.All(entries, e => Assert.Equal(CompressionMethod.Stored, e.CompressionMethod));

                string[] lines = ShiftJis.GetString(Read(zip, "bcholder.csv")).Split('\n');
                Assert.Equal(3, lines.Length);
                Assert.StartsWith("\"山田 太郎\",\"カナ\",\"Example & Co.\",", lines[0]);
                Assert.EndsWith(",\"0000.jpg\",\"0000_b.jpg\"", lines[0]);
                Assert.StartsWith("\"Jane \"\"JJ\"\" Doe\",", lines[1]);
                Assert.EndsWith(",\"0001.jpg\",\"\"", lines[1]);
                Assert.EndsWith(",\"0002.jpg\",\"\"", lines[2]);

                AssertCardImage(Read(zip, "images/0000.jpg"), Color.LightBlue);
                AssertCardImage(Read(zip, "images/0000_b.jpg"), Color.Pink);
                AssertCardImage(Read(zip, "images/0001.jpg"), Color.Yellow);
                AssertCardImage(Read(zip, "images/0002.jpg"), Color.White);
            }
        }

        static byte[] Read(ZipFile zip, string name)
        {
            using (Stream input = zip.GetInputStream(zip.GetEntry(name)))
            using (MemoryStream output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }

        /// <summary>
        /// A converted card: a portrait 251x416 JPEG whose inside has the scan's colour (white for
        /// a card drawn from its text).
        /// </summary>
        public static void AssertCardImage(byte[] jpeg, Color color)
        {
            using (Bitmap bitmap = new Bitmap(new MemoryStream(jpeg)))
            {
                Assert.Equal(ImageFormat.Jpeg.Guid, bitmap.RawFormat.Guid);
                Assert.Equal(new Size(251, 416), bitmap.Size);
                Color pixel = bitmap.GetPixel(20, 8);
                Assert.True(Math.Abs(pixel.R - color.R) + Math.Abs(pixel.G - color.G) + Math.Abs(pixel.B - color.B) < 40,
                    "expected " + color + ", found " + pixel);
            }
        }

        /// <summary>
        /// Runs a transfer on a BackgroundWorker set up as FtpDialog sets up its own.
        /// </summary>
        public static RunWorkerCompletedEventArgs Run(Func<BackgroundWorker, Transfer> create)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += create(worker).Start;
            RunWorkerCompletedEventArgs result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            worker.RunWorkerCompleted += (sender, e) => { result = e; done.Set(); };
            worker.RunWorkerAsync();
            Assert.True(done.WaitOne(TimeSpan.FromMinutes(2)), "the transfer did not end");
            return result;
        }

        /// <summary>
        /// Runs BcConsole.Start as Main does, on a thread of its own, and presses the transfer
        /// dialog's Close button as soon as the dialog is idle.
        /// </summary>
        public static int StartAndClose(params string[] args)
        {
            int code = 0;
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                EventHandler close = (sender, e) =>
                {
                    Form dialog = Application.OpenForms.OfType<FtpDialog>().FirstOrDefault();
                    if (dialog != null)
                    {
                        ((Button)dialog.Controls["closeButton"]).PerformClick();
                    }
                };
                Application.Idle += close;
                try
                {
                    code = new BcConsole(args).Start();
                }
                catch (Exception e)
                {
                    error = e;
                }
                Application.Idle -= close;
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
            {
                throw error;
            }
            return code;
        }

        /// <summary>
        /// The FTP stand-in of stubs/, receiving into a new folder.
        /// </summary>
        public sealed class FtpServer : IDisposable
        {
            public readonly string Folder = NewFolder();

            public FtpServer(string address)
            {
                Script("start " + address + " " + Folder);
            }

            public void Dispose()
            {
                Script("stop");
            }

            static void Script(string arguments, [CallerFilePath] string source = "")
            {
                string script = Path.Combine(Path.GetDirectoryName(source), "..", "stubs", "ftp-server.sh");
                using (Process process = Process.Start(new ProcessStartInfo("bash", script + " " + arguments) { UseShellExecute = false }))
                {
                    process.WaitForExit();
                    Assert.Equal(0, process.ExitCode);
                }
            }
        }
    }
}
