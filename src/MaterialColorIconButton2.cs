/*
 * Paints a flat button with slightly rounded corners, an optional alpha-faded icon and centred
 * text, and lightens its fill while the pointer is over it. EnsureRegion rebuilds the window
 * Region from BuildRoundedPath only when the size differs from the last one built. It is reached
 * from size changes, handle creation and every paint. The enter and leave handlers flip one hover
 * flag that OnPaint reads for both the fill colour and the icon opacity.
 */
using MaterialSkin.Controls;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace SMU_Auto_Cailbration
{
    public class MaterialColorIconButton2 : MaterialButton
    {
        // 1. 아이콘 속성
        private Image _colorIcon;
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Appearance")]
        public Image ColorIcon
        {
            get => _colorIcon;
            set { _colorIcon = value; Invalidate(); }
        }

        private int _customIconSize = 24;
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Appearance")]
        public int CustomIconSize
        {
            get => _customIconSize;
            set { _customIconSize = value; Invalidate(); }
        }

        /// <summary>
        /// Set by OnMouseEnter, cleared by OnMouseLeave, read only in OnPaint.
        /// </summary>
        private bool _isHovered = false;

        // UI 스레드에서 한 번만 만들어 재사용 (Paint마다 GC 부담 제거)
        private readonly ImageAttributes _imgAttributes = new ImageAttributes();
        /// <summary>
        /// A new ColorMatrix is the identity, so changing only Matrix33 scales the icon's alpha and
        /// leaves its colours unchanged.
        /// </summary>
        private readonly ColorMatrix _colorMatrix = new ColorMatrix();

        // Region은 Paint에서 만들지 않고 크기 변경 시에만 재계산
        private Size _regionSize = Size.Empty;

        public MaterialColorIconButton2()
        {
            Icon = null;
            AutoSize = false;
            DrawShadows = false;

            // Non-selectable, so clicking does not move keyboard focus to the button.
            SetStyle(ControlStyles.Selectable, false);
            // With user painting and double buffering, OnPaint does all the drawing into an
            // off-screen buffer.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);

            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            FlatAppearance.BorderColor = Color.FromArgb(0, 255, 255, 255);
            FlatAppearance.MouseDownBackColor = Color.Transparent;
            FlatAppearance.MouseOverBackColor = Color.Transparent;
        }

        private GraphicsPath BuildRoundedPath()
        {
            // Shrinking by one pixel keeps the right and bottom arcs on the last visible pixel row
            // and column.
            Rectangle rect = new Rectangle(0, 0, Width - 1, Height - 1);

            // Used as the arc's bounding size, so each corner is a quarter of a 4×4 ellipse.
            int radius = 4; // 모서리 둥글기

            GraphicsPath path = new GraphicsPath();

            // Buttons 4 pixels wide or tall or smaller get a plain rectangle, because the corner
            // arcs would not fit.
            if (rect.Width <= radius || rect.Height <= radius)
            {
                path.AddRectangle(rect);
                return path;
            }

            path.AddArc(rect.X, rect.Y, radius, radius, 180, 90);
            path.AddArc(rect.Right - radius, rect.Y, radius, radius, 270, 90);
            path.AddArc(rect.Right - radius, rect.Bottom - radius, radius, radius, 0, 90);
            path.AddArc(rect.X, rect.Bottom - radius, radius, radius, 90, 90);
            path.CloseAllFigures();
            return path;
        }

        private void EnsureRegion()
        {
            // Before the handle exists, or at zero size, no Region is set; OnHandleCreated calls
            // this again once the handle is there.
            if (!IsHandleCreated || Width <= 0 || Height <= 0) return;
            // Comparing with the last built size lets the calls from every OnPaint return at once.
            if (Size == _regionSize) return;   // 크기가 그대로면 재사용
            _regionSize = Size;
            // The previous Region is disposed only after the new one is assigned, so the control
            // never holds a disposed region.
            Region old = Region;
            using (GraphicsPath path = BuildRoundedPath())
            {
                Region = new Region(path);
            }
            old?.Dispose();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            EnsureRegion();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            EnsureRegion();
        }

        protected override void Dispose(bool disposing)
        {
            // Only the ImageAttributes needs disposing; ColorMatrix is an ordinary managed object.
            if (disposing) _imgAttributes.Dispose();
            base.Dispose(disposing);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            _isHovered = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _isHovered = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // A paint that arrives during disposal or before the handle exists draws nothing.
            if (IsDisposed || Disposing || !IsHandleCreated) return;

            EnsureRegion();   // 크기 변경 시에만 실제로 갱신

            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;

            Rectangle clientRect = new Rectangle(0, 0, Width, Height);

            // Clearing to the parent's colour makes the pixels outside the rounded path match what
            // lies behind the button.
            using (GraphicsPath path = BuildRoundedPath())
            {
                // 바깥은 부모 배경색
                if (Parent != null)
                    g.Clear(Parent.BackColor);
                else
                    g.Clear(BackColor);

                // On hover, BackColor is lightened by 10 percent toward white; otherwise the fill
                // is BackColor itself.
                Color fillColor = _isHovered ? ControlPaint.Light(BackColor, 0.1f) : BackColor;
                using (SolidBrush br = new SolidBrush(fillColor))
                {
                    g.FillPath(br, path); // 경계선 없이 채움
                }
            }

            // 이미지 드로잉
            if (_colorIcon != null)
            {
                // The icon is fully opaque on hover and drawn at 85 percent alpha otherwise.
                _colorMatrix.Matrix33 = _isHovered ? 1.0f : 0.85f; // alpha
                _imgAttributes.SetColorMatrix(_colorMatrix);

                // Centres the icon; a 100×40 button with a 24-pixel icon gives dx 38 and dy 8.
                int dx = (Width - _customIconSize) / 2;
                int dy = (Height - _customIconSize) / 2;

                // With a caption, the icon moves to 8 pixels from the left, while the text below
                // is still centred across the whole button.
                if (!string.IsNullOrEmpty(this.Text))
                    dx = 8;

                // The whole source image is scaled into the CustomIconSize square through the
                // alpha matrix.
                g.DrawImage(
                    _colorIcon,
                    new Rectangle(dx, dy, _customIconSize, _customIconSize),
                    0, 0, _colorIcon.Width, _colorIcon.Height,
                    GraphicsUnit.Pixel,
                    _imgAttributes
                );
            }

            // Text is drawn last, so it sits above the fill and the icon.
            TextRenderer.DrawText(g, this.Text, this.Font, clientRect, this.ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
