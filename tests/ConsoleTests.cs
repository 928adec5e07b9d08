/*
 * Runs BcConsole.Start through Cards.StartAndClose with built command lines and CSV files. Each
 * case checks either the returned code or the ErrorCode of the thrown BcTransferException. Each
 * test instance gets its own temp folder holding a white front.jpg for the CSVs to name.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using BCTP.common;
using Xunit;

namespace BCTP.Tests
{
    /// <summary>
    /// BcConsole.Start, as Main calls it with the command line.
    /// </summary>
    public class ConsoleTests
    {
        readonly string folder = Cards.NewFolder();

        public ConsoleTests()
        {
            Cards.WriteScan(folder + "front.jpg", Color.White, ImageFormat.Jpeg);
        }

        string Csv(string name, int rows, int columns, string image)
        {
            // Each cell is a quoted 名刺 plus its column number. With 16 columns, the whole cell
            // "名刺12" becomes the image path; the quotes in the search text keep it from matching
            // any other cell.
            string row = string.Join(",", Enumerable.Range(0, columns).Select(c => "\"名刺" + c + "\""));
            // The front image is column 12 of 16, or column 19 of 21.
            row = row.Replace("\"名刺" + (columns == 16 ? 12 : 19) + "\"", "\"" + image + "\"");
            // Rows end in CRLF and are written as Shift_JIS. Zero rows give an empty file, which
            // is the case expected to give 400.
            File.WriteAllText(folder + name, string.Concat(Enumerable.Repeat(row + "\r\n", rows)), Cards.ShiftJis);
            return folder + name;
        }

        [Theory]
        [InlineData(16)]
        [InlineData(21, "-n", "YMFP", "-v", "10")]
        public void GoodCsvOpensTheTransferDialogAndCloseGivesMinusOne(int columns, params string[] options)
        {
            string csv = Csv("cards.csv", 2, columns, folder + "front.jpg");

            // A 16-column file given these same options is refused with 402, so the column count
            // and the options must agree.
            Assert.Equal(-1, Cards.StartAndClose(new[] { "-csv", csv }.Concat(options).ToArray()));
        }

        [Fact]
        public void EachFaultInTheArgumentsOrTheCsvHasItsCode()
        {
            string good = Csv("good.csv", 1, 16, folder + "front.jpg");
            // The limit comes from the settings, so the 401 case stays one row over whatever is
            // configured.
            int max = Properties.Settings.Default.MaxTransferCountToiPhone;

            Assert.Equal(100, Code("-csv"));
            Assert.Equal(101, Code("-cvs", good));
            Assert.Equal(300, Code("-csv", folder + "missing.csv"));
            Assert.Equal(301, Code("-csv", Csv("noimage.csv", 1, 16, folder + "missing.jpg")));
            Assert.Equal(400, Code("-csv", Csv("empty.csv", 0, 16, "")));
            Assert.Equal(401, Code("-csv", Csv("many.csv", max + 1, 16, folder + "front.jpg")));
            Assert.Equal(402, Code("-csv", Csv("columns.csv", 1, 15, folder + "front.jpg")));
            Assert.Equal(402, Code("-csv", good, "-n", "YMFP", "-v", "10"));
            Assert.Equal(500, Code("-csv", good, "-n", "OTHER", "-v", "10"));
            Assert.Equal(501, Code("-csv", good, "-n", "ymfp", "-v", "9.5"));
            Assert.Equal(501, Code("-csv", good, "-n", "YMFP", "-v", "ten"));
        }

        static int Code(params string[] args)
        {
            // Every case must throw; a returned code fails Assert.Throws.
            return Assert.Throws<BcTransferException>(() => Cards.StartAndClose(args)).ErrorCode;
        }
    }
}
