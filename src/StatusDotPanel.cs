using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SMU_Auto_Cailbration
{
    /// <summary>
    /// Panel that paints one filled round dot in DotColor, centred and as large as the shorter
    /// side allows (연결 상태 LED).
    /// </summary>
    public class StatusDotPanel : Panel
    {
        private Color _dotColor = Color.Gray;

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Appearance")]
        public Color DotColor
        {
            get => _dotColor;
            set { _dotColor = value; Invalidate(); }
        }

        public StatusDotPanel()
        {
            DoubleBuffered = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // A 1 px margin keeps the anti-aliased edge inside the panel.
            int d = Math.Min(Width, Height) - 2;
            if (d <= 0) return;

            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (SolidBrush brush = new SolidBrush(_dotColor))
            {
                e.Graphics.FillEllipse(brush, (Width - d) / 2f, (Height - d) / 2f, d, d);
            }
        }
    }
}
