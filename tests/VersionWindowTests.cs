using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BCTP.Tests
{
    public class VersionWindowTests
    {
        /// <summary>
        /// The window Main opens without arguments: its layout and logo come from the resources,
        /// the header drawn by the tick is still on screen a second later, once the form's late
        /// paints have come, and Esc closes it.
        /// </summary>
        [Fact]
        public void VersionWindowOpensWithItsResourcesAndEscClosesIt()
        {
            FormVersion form = null;
            Image logo = null;
            Point urlLocation = Point.Empty;
            Color headerLeft = Color.Empty;
            Stopwatch sinceTick = new Stopwatch();
            Thread thread = new Thread(() =>
            {
                form = new FormVersion();
                ((System.Windows.Forms.Timer)typeof(FormVersion).GetField("timer1", BindingFlags.NonPublic | BindingFlags.Instance)
                    .GetValue(form)).Tick += (sender, e) => sinceTick.Start();
                // A slow first start, as from the exe: the 1 ms timer is due before the form's paints.
                form.Shown += (sender, e) => Thread.Sleep(100);
                Application.Idle += (sender, e) =>
                {
                    if (!form.IsDisposed && sinceTick.ElapsedMilliseconds > 1000)
                    {
                        logo = ((PictureBox)form.Controls["pictureBox2"]).Image;
                        urlLocation = form.Controls["URL"].Location;
                        Control header = form.Controls["pictureBox1"];
                        using (Bitmap screen = new Bitmap(1, 1))
                        {
                            using (Graphics g = Graphics.FromImage(screen))
                            {
                                g.CopyFromScreen(header.PointToScreen(new Point(2, header.Height / 2)), Point.Empty, new Size(1, 1));
                            }
                            headerLeft = screen.GetPixel(0, 0);
                        }
                        typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                            .Invoke(form, new object[] { new KeyEventArgs(Keys.Escape) });
                    }
                };
                Application.Run(form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(60000), "Esc did not close the version window");
            Assert.NotNull(logo);
            Assert.NotEqual(Point.Empty, urlLocation);
            Assert.True(headerLeft.B > headerLeft.R + 100, "the header is not blue on screen: " + headerLeft);
            Assert.True(form.IsDisposed);
        }
    }
}
