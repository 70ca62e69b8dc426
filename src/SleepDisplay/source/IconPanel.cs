using System.Drawing;
using System.Windows.Forms;

namespace VeltaDex.SleepDisplay
{
    /// <summary>
    /// A panel that draws an icon over its area.
    /// </summary>
    public class IconPanel : Panel
    {
        private Icon _Icon;

        /// <summary>
        /// Gets or sets the icon that this panel draws.
        /// </summary>
        public Icon Icon
        {
            get { return _Icon; }
            set
            {
                _Icon = value;
                // Repaint at once, so a new or null icon shows without waiting for another paint.
                Invalidate();
            }
        }

        /// <summary>
        /// Draws the icon over the area of the panel.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // With no icon, only the panel's background is drawn.
            if(_Icon != null)
                e.Graphics.DrawIcon(_Icon, ClientRectangle);
        }
    }
}
