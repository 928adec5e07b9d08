/*
 * Shows an about box whose header is painted by hand onto pictureBox1 instead of by the labels.
 * Once the form is shown, a one-shot timer fills the box with a blue-to-white gradient and draws
 * the Address text, the version line and the underlined URL at the matching labels' positions. The
 * mouse handlers reuse the URL label's bounds as a hit area: the link is yellow while the pointer
 * is over it, blue otherwise, and a click inside it opens URL.Text. Escape disposes the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


namespace BCTP
{
	public class FormVersion : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label Address;
		/// <summary>
		/// Fires once per showing: FormVersion_Shown starts it and the tick's finally block stops
		/// it.
		/// </summary>
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.Label URL;
		private System.Windows.Forms.Label ApplicationVersion;
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormVersion));
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.Address = new System.Windows.Forms.Label();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.URL = new System.Windows.Forms.Label();
			this.ApplicationVersion = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.AccessibleDescription = null;
			this.pictureBox1.AccessibleName = null;
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.BackgroundImage = null;
			this.pictureBox1.Font = null;
			this.pictureBox1.ImageLocation = null;
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			this.pictureBox1.MouseLeave += new System.EventHandler(this.pictureBox1_MouseLeave);
			this.pictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseMove);
			this.pictureBox1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseDoubleClick);
			this.pictureBox1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseClick);
			// 
			// Address
			// 
			this.Address.AccessibleDescription = null;
			this.Address.AccessibleName = null;
			resources.ApplyResources(this.Address, "Address");
			this.Address.BackColor = System.Drawing.Color.White;
			this.Address.Font = null;
			this.Address.Name = "Address";
			this.Address.Click += new System.EventHandler(this.Address_Click);
			// 
			// timer1
			// 
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// pictureBox2
			// 
			this.pictureBox2.AccessibleDescription = null;
			this.pictureBox2.AccessibleName = null;
			resources.ApplyResources(this.pictureBox2, "pictureBox2");
			this.pictureBox2.BackgroundImage = null;
			this.pictureBox2.Font = null;
			this.pictureBox2.Image = global::BCTP.Properties.Resources._selvoVioLogo;
			this.pictureBox2.ImageLocation = null;
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.TabStop = false;
			// 
			// URL
			// 
			this.URL.AccessibleDescription = null;
			this.URL.AccessibleName = null;
			resources.ApplyResources(this.URL, "URL");
			this.URL.Font = null;
			this.URL.Name = "URL";
			// 
			// ApplicationVersion
			// 
			this.ApplicationVersion.AccessibleDescription = null;
			this.ApplicationVersion.AccessibleName = null;
			resources.ApplyResources(this.ApplicationVersion, "ApplicationVersion");
			this.ApplicationVersion.Font = null;
			this.ApplicationVersion.Name = "ApplicationVersion";
			// 
			// FormVersion
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.White;
			this.BackgroundImage = null;
			this.Controls.Add(this.ApplicationVersion);
			this.Controls.Add(this.URL);
			this.Controls.Add(this.pictureBox2);
			this.Controls.Add(this.Address);
			this.Controls.Add(this.pictureBox1);
			this.Font = null;
			this.Icon = null;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormVersion";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.TransparencyKey = System.Drawing.Color.Maroon;
			this.Shown += new System.EventHandler(this.FormVersion_Shown);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormVersion_KeyDown);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		private System.ComponentModel.IContainer components = null;

		public FormVersion()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}


		private void FormVersion_Shown(object sender, System.EventArgs e)
		{
			// The smallest interval defers drawing to the first idle turn of the message loop
			// after Shown, instead of drawing inside the Shown handler.
			timer1.Interval = 1;
			timer1.Start();
		}

		private void timer1_Tick(object sender, System.EventArgs e)
		{
			System.Drawing.Graphics g = null;
			System.Drawing.Drawing2D.LinearGradientBrush grad = null;
			try
			{
				// Handle the pending messages first (Windows paints before the timer, Mono after), so
				// a late paint of the form or the picture box does not clear the header drawn here.
				Application.DoEvents();
				g = pictureBox1.CreateGraphics();

				// The gradient runs along x from 0 to the box width, so every row shades from blue
				// at the left edge to white at the right.
				grad = new System.Drawing.Drawing2D.LinearGradientBrush(
					new System.Drawing.Point(0, 0),
					new System.Drawing.Point(pictureBox1.Width, 0),
					Color.FromArgb(57, 147, 233),
					Color.White);

				g.FillRectangle(grad, new System.Drawing.Rectangle(0,0, pictureBox1.Width, pictureBox1.Height));

				using (System.Drawing.Font fontv = new Font("MS UI Gothic", 9, System.Drawing.FontStyle.Bold))
				{
					g.DrawString(Address.Text, fontv, System.Drawing.Brushes.Black, Address.Location.X, Address.Location.Y);

					System.Diagnostics.FileVersionInfo v = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
					g.DrawString(BCTP.Properties.Resources.ApplicationVersion + "  " + v.FileMajorPart.ToString() + "." + v.FileMinorPart.ToString() + "." + v.FileBuildPart.ToString(), fontv, System.Drawing.Brushes.Black, ApplicationVersion.Location.X, ApplicationVersion.Location.Y);
				}

				DrawURL(g, System.Drawing.Brushes.Blue);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, BCTP.Properties.Resources.TitleWarning, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				// Stopping in finally keeps the timer one-shot even when drawing throws, so a
				// failure raises one error box, not one per tick.
				timer1.Stop();

				if (null != g)
				{
					g.Dispose();
				}

				if (null != grad)
				{
					grad.Dispose();
				}
			}
		}

		private void pictureBox1_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Both edges are inclusive: with the URL label at X 10 and width 100, clicks at X 10
			// through 110 count.
			if (URL.Location.X <= e.X && e.X <= URL.Location.X + URL.Width &&
				URL.Location.Y <= e.Y && e.Y <= URL.Location.Y + URL.Height)
			{
				System.Diagnostics.Process.Start(URL.Text);
			}
		}

		private void pictureBox1_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (URL.Location.X <= e.X && e.X <= URL.Location.X + URL.Width &&
				URL.Location.Y <= e.Y && e.Y <= URL.Location.Y + URL.Height)
			{
				System.Diagnostics.Process.Start(URL.Text);
			}
		}

		/// <summary>
		/// Callers pass blue for the normal link and yellow for hover.
		/// </summary>
		private void DrawURL(System.Drawing.Graphics g, Brush BC)
		{
            using (System.Drawing.Font fontu = new Font("MS UI Gothic", 9, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))
            {
                g.DrawString(URL.Text, fontu, BC, URL.Location.X, URL.Location.Y);
            }
		}

		private void pictureBox1_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			System.Drawing.Graphics g = null;
			try
			{
				g = pictureBox1.CreateGraphics();

				// The URL is redrawn on every move, not only when the pointer crosses its edge.
				if (URL.Location.X <= e.X && e.X <= URL.Location.X + URL.Width &&
					URL.Location.Y <= e.Y && e.Y <= URL.Location.Y + URL.Height)
				{
					DrawURL(g, System.Drawing.Brushes.Yellow);
				}
				else
				{
					DrawURL(g, System.Drawing.Brushes.Blue);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, BCTP.Properties.Resources.TitleWarning, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				if (null != g)
				{
					g.Dispose();
				}
			}
		}

		/// <summary>
		/// MouseMove stops firing once the pointer leaves the box, so without this reset the link
		/// could stay yellow.
		/// </summary>
		private void pictureBox1_MouseLeave(object sender, System.EventArgs e)
		{
			System.Drawing.Graphics g = null;
			try
			{
				g = pictureBox1.CreateGraphics();

				DrawURL(g, System.Drawing.Brushes.Blue);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, BCTP.Properties.Resources.TitleWarning, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				if (null != g)
				{
					g.Dispose();
				}
			}
		}

		private void FormVersion_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				// Dispose(true) also disposes components, which holds timer1.
				this.Dispose();
			}
		}

        private void Address_Click(object sender, System.EventArgs e)
        {

        }
	}
}
