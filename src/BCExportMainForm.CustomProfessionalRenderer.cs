/*
 * Supplies fixed RGB colors for the gradients of tool strips, menu strips and tool strip panels by
 * overriding a ProfessionalColorTable; every color not overridden here keeps the base table's
 * value.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BCTP
{
    public class CustomProfessionalRenderer : ProfessionalColorTable
    {
        public override Color ToolStripGradientBegin
        {
            get
            {
                return Color.FromArgb(223, 236, 254);
            }
        }

        public override Color ToolStripGradientMiddle
        {
            get
            {
                return Color.FromArgb(203, 225, 252);
            }
        }

        public override Color ToolStripGradientEnd
        {
            get
            {
                return Color.FromArgb(135, 173, 228);
            }
        }

        /// <summary>
        /// The menu strip and the tool strip panel use the same begin and end colors, so changing
        /// one pair without the other makes the two areas look different.
        /// </summary>
        public override Color MenuStripGradientBegin
        {
            get
            {
                return Color.FromArgb(158, 190, 245);
            }
        }

        public override Color MenuStripGradientEnd
        {
            get
            {
                return Color.FromArgb(196, 218, 250);
            }
        }

        public override Color ToolStripPanelGradientBegin
        {
            get
            {
                return Color.FromArgb(158, 190, 245);
            }
        }

        public override Color ToolStripPanelGradientEnd
        {
            get
            {
                return Color.FromArgb(196, 218, 250);
            }
        }

    }
}
