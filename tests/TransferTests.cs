/*
 * Checks each transfer on the three sample cards of Cards.Three. FtpTransfer sends the zip to the
 * FTP server script, and FtpDialog's private CompressData saves it to a folder. FtTransfer writes
 * an XML file and images into a device folder, and Util.CreateImageFile converts single scans.
 * Each test instance gets its own temp folder of scans.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BCTP.common;
using BCTP.ft;
using BCTP.ftp;
using Xunit;

namespace BCTP.Tests
{
    /// <summary>
    /// The transfers that FtpDialog starts: to the iPhone over FTP, into a saved zip, and to an
    /// Android device folder.
    /// </summary>
    public class TransferTests
    {
        readonly string folder = Cards.NewFolder();

        static RunWorkerCompletedEventArgs ToIPhone(string address, List<BcInfo> cards)
        {
            Uri uri = new Uri("ftp://" + address + ":" + Properties.Resources.Port + "/");
            // FtpUtil and FtpTransfer get the same worker that Cards.Run starts. A failure comes
            // back in the completed event's Error rather than as a throw.
            return Cards.Run(worker => new FtpTransfer(cards, worker, new FtpUtil(uri, worker)));
        }

        [Fact]
        public void IPhoneTransferSendsTheZipOverFtp()
        {
            using (Cards.FtpServer server = new Cards.FtpServer("127.0.0.2"))
            {
                RunWorkerCompletedEventArgs result = ToIPhone("127.0.0.2", Cards.Three(folder));

                Assert.Null(result.Error);
                Assert.False(result.Cancelled);
                Cards.AssertZip(server.Folder + Properties.Resources.ZipFileName);
                Assert.False(File.Exists(Path.GetTempPath() + Properties.Resources.ZipFileName), "the sent zip stays in the temp folder");

                // 127.0.0.1 is this PC: the zip stays in the temp folder and nothing is sent.
                File.Delete(server.Folder + Properties.Resources.ZipFileName);
                // Three rewrites the same scans, so each run starts from the same files.
                Assert.Null(ToIPhone("127.0.0.1", Cards.Three(folder)).Error);
                Cards.AssertZip(Path.GetTempPath() + Properties.Resources.ZipFileName);
                Assert.Empty(Directory.GetFiles(server.Folder));
            }

            // No FTP server answers there.
            BcTransferException error = Assert.IsType<BcTransferException>(ToIPhone("127.0.0.2", Cards.Three(folder)).Error);
            // 200 is the code expected when no FTP server answers.
            Assert.Equal(200, error.ErrorCode);
        }

        [Fact]
        public void SaveWritesTheSameZipIntoTheFolder()
        {
            string saveFolder = Cards.NewFolder();
            // The dialog is only constructed, never shown. CompressData is private and is found by
            // name through reflection, so renaming it breaks this test.
            FtpDialog dialog = new FtpDialog(Cards.Three(folder));

            // The work of the Save button, once its folder dialog has answered.
            typeof(FtpDialog).GetMethod("CompressData", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(dialog, new object[] { saveFolder });

            Cards.AssertZip(saveFolder + Properties.Resources.ZipFileName);
            // The folder must hold the zip alone, so nothing temporary is left beside it.
            Assert.Equal(new[] { saveFolder + Properties.Resources.ZipFileName }, Directory.GetFiles(saveFolder));
        }

        [Fact]
        public void AndroidTransferCopiesTheXmlAndEveryImageItNames()
        {
            string device = Cards.NewFolder();

            RunWorkerCompletedEventArgs result = Cards.Run(worker => new FtTransfer(Cards.Three(folder), worker, new FtUtil(device, worker)));

            Assert.Null(result.Error);
            string xml = Cards.ShiftJis.GetString(File.ReadAllBytes(device + Properties.Resources.AndroidXmlFileName));
            Assert.Equal(3, Regex.Matches(xml, "<BC>").Count);
            Assert.Contains("<name>山田 太郎</name>", xml);
            Assert.Contains("<company>Example &amp; Co.</company>", xml);
            string[] images = Regex.Matches(xml, "<image[12]>([^<]+)</image[12]>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            // Image ids follow BcInfo.getXmlLine: card 0 has front 0000 and back 0 + 3 = 0003.
            // Cards 1 and 2 have no back, so their image2 is empty and the regex, which needs at
            // least one character, skips it.
            Assert.Equal(new[] { "0000.jpg", "0003.jpg", "0001.jpg", "0002.jpg" }, images);
            Assert.Equal(images.OrderBy(i => i).Concat(new[] { Properties.Resources.AndroidXmlFileName }),
                Directory.GetFiles(device).Select(Path.GetFileName).OrderBy(f => f));
            // Card 2's scan is not an image, so its card is drawn from its text on white.
            Cards.AssertCardImage(File.ReadAllBytes(device + "0002.jpg"), System.Drawing.Color.White);
            Cards.AssertCardImage(File.ReadAllBytes(device + "0001.jpg"), System.Drawing.Color.Yellow);
        }

        [Fact]
        public void ScansAreCopiedConvertedFromTiffOrRefused()
        {
            Cards.Three(folder);
            File.WriteAllText(folder + "broken.tif", "not a TIFF");

            Assert.True(Util.CreateImageFile(folder + "scan.tif", folder + "fromTiff"));
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(folder + "fromTiff"))
            {
                // The pixel is compared exactly, ARGB for ARGB, unlike the tolerant check of
                // AssertCardImage.
                Assert.Equal(System.Drawing.Color.Yellow.ToArgb(), bitmap.GetPixel(100, 100).ToArgb());
            }
            // A .tif that is not a TIFF, a .jpg that is not an image and a missing file each give
            // false rather than an exception.
            Assert.False(Util.CreateImageFile(folder + "broken.tif", folder + "fromBroken"));
            Assert.False(Util.CreateImageFile(folder + "unreadable.jpg", folder + "fromUnreadable"));
            Assert.False(Util.CreateImageFile(folder + "missing.jpg", folder + "fromMissing"));
        }
    }
}
