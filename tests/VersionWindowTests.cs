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
        /// and Esc closes it.
        /// </summary>
        [Fact]
        public void VersionWindowOpensWithItsResourcesAndEscClosesIt()
        {
            FormVersion form = null;
            Image logo = null;
            Point urlLocation = Point.Empty;
            Thread thread = new Thread(() =>
            {
                form = new FormVersion();
                Application.Idle += (sender, e) =>
                {
                    if (!form.IsDisposed && form.Visible)
                    {
                        logo = ((PictureBox)form.Controls["pictureBox2"]).Image;
                        urlLocation = form.Controls["URL"].Location;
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
            Assert.True(form.IsDisposed);
        }
    }
}
