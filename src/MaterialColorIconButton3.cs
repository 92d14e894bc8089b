/*
 * Paints a flat button with a rounded fill, an optional icon and centred text, and animates three
 * effects: a hover overlay, a black press overlay and a circular ripple spreading from the click
 * point. Mouse handlers only set targets or restart the ripple, then call StartAnim. A 15 ms
 * WinForms Timer then steps the current amounts toward their targets in AnimTick, repainting until
 * nothing moves, and then stops itself. OnPaint reads those amounts each frame and layers fill,
 * hover, press, ripple, icon and text in that order. The rounded shape is painted, not set as a
 * window Region, and the area outside it is cleared to the parent's colour.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using MaterialSkin.Controls;

namespace SMU_Auto_Cailbration
{
    // MaterialButton 기반 버튼: hover 오버레이 보간, press, 클릭 지점 ripple.
    public class MaterialColorIconButton3 : MaterialButton
    {
        private Image _colorIcon;
        /// <summary>
        /// Drives every animation. It runs only while some amount is still moving, and AnimTick
        /// stops it once all have settled.
        /// </summary>
        private readonly Timer _anim;

        // ripple 중심점
        private PointF _rippleCenter;

        [Browsable(true), Category("Appearance")]
        public Image ColorIcon
        {
            get => _colorIcon;
            set { _colorIcon = value; Invalidate(); }
        }

        private int _customIconSize = 24;
        [Browsable(true), Category("Appearance")]
        public int CustomIconSize
        {
            get => _customIconSize;
            set { _customIconSize = value; Invalidate(); }
        }

        // --- hover (보간) ---
        private float _hoverAmount = 0f;
        /// <summary>
        /// The hover amount eases toward this target: 1 while the pointer is inside, 0 after it
        /// leaves.
        /// </summary>
        private float _hoverTarget = 0f;
        // --- press (보간) ---
        private float _pressAmount = 0f;
        /// <summary>
        /// The press target is 1 from a left-button press until the release or until the pointer
        /// leaves.
        /// </summary>
        private float _pressTarget = 0f;

        /// <summary>
        /// Caps the hover overlay's opacity. The overlay colour comes from HoverColor or
        /// AutoContrastColor, so on a light background hovering darkens.
        /// </summary>
        [Browsable(true), Category("Appearance"), Description("마우스 오버 시 덧칠되는 흰색 오버레이의 최대 세기 (0~1)")]
        public float HoverLighten { get => _hoverStrength; set { _hoverStrength = value; Invalidate(); } }
        /// <summary>
        /// Caps the black press overlay; at the default 0.22, a full press overlays black at alpha
        /// 56.
        /// </summary>
        [Browsable(true), Category("Appearance"), Description("누르는 동안 덧칠되는 검정 오버레이의 최대 세기 (0~1)")]
        public float PressDarken { get => _pressStrength; set { _pressStrength = value; Invalidate(); } }

        private float _hoverStrength = 0.16f;
        private float _pressStrength = 0.22f;

        // --- ripple ---
        private bool _rippleActive = false;
        /// <summary>
        /// Ripple progress from 0 to 1, advanced by AnimTick and mapped to radius and fade in
        /// OnPaint.
        /// </summary>
        private float _rippleAmount = 0f;
        /// <summary>
        /// Distance from the click point to the farthest corner, set in OnMouseDown; the ripple
        /// radius grows toward it.
        /// </summary>
        private float _rippleMaxRadius = 0f;

        [Browsable(true), Category("Appearance"), Description("물결 색. 비워두면(Empty) 배경 밝기에 맞춰 자동(밝은 배경=검정, 어두운 배경=흰색)")]
        public Color RippleColor { get => _rippleColor; set { _rippleColor = value; Invalidate(); } }
        /// <summary>
        /// Empty makes OnPaint choose black or white from BackColor on every frame.
        /// </summary>
        private Color _rippleColor = Color.Empty;

        [Browsable(true), Category("Appearance"), Description("마우스 오버 색. 비워두면(Empty) 배경 밝기에 맞춰 자동. accent 색을 넣으면 MaterialButton처럼 색 하이라이트가 된다")]
        public Color HoverColor { get => _hoverColor; set { _hoverColor = value; Invalidate(); } }
        private Color _hoverColor = Color.Empty;

        [Browsable(true), Category("Appearance"), Description("물결 진하기(0~1). hover보다 진하게 둬야 클릭 물결이 뚜렷이 구분된다")]
        public float RippleStrength { get => _rippleStrength; set { _rippleStrength = value; Invalidate(); } }
        /// <summary>
        /// At the default 0.5, the ripple fill starts at alpha 127 before fading.
        /// </summary>
        private float _rippleStrength = 0.5f;

        [Browsable(true), Category("Appearance"), Description("모서리 둥글기(px). 0이면 사각, 클수록 둥글다")]
        public int CornerRadius { get => _cornerRadius; set { _cornerRadius = value; Invalidate(); } }
        private int _cornerRadius = 8;

        private readonly ImageAttributes _imgAttributes = new ImageAttributes();
        /// <summary>
        /// Identity at creation; OnPaint changes only Matrix33, the alpha scale.
        /// </summary>
        private readonly ColorMatrix _colorMatrix = new ColorMatrix();

        public MaterialColorIconButton3()
        {
            Icon = null;
            AutoSize = false;
            DrawShadows = false;

            // Non-selectable, so clicks do not move keyboard focus to the button.
            SetStyle(ControlStyles.Selectable, false);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);

            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            FlatAppearance.BorderColor = Color.FromArgb(0, 255, 255, 255);
            FlatAppearance.MouseDownBackColor = Color.Transparent;
            FlatAppearance.MouseOverBackColor = Color.Transparent;

            // Created here but started only by StartAnim. The 15 ms interval paces every step size
            // used in AnimTick.
            _anim = new Timer { Interval = 15 };
            _anim.Tick += AnimTick;
        }

        // 타이머와 ImageAttributes 해제
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stopped before disposal so no further ticks are raised.
                if (_anim != null)
                {
                    _anim.Stop();
                    _anim.Dispose();
                }
                _imgAttributes?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void AnimTick(object sender, EventArgs e)
        {
            bool moving = false;
            // Hover rises 0.22 per tick (0 to 1 in 5 ticks) and falls 0.14 per tick (8 ticks). The
            // non-short-circuit |= still runs the press step below.
            moving |= Approach(ref _hoverAmount, _hoverTarget, _hoverTarget > _hoverAmount ? 0.22f : 0.14f);
            // Press rises 0.40 per tick (3 ticks) and releases at 0.18 per tick (6 ticks).
            moving |= Approach(ref _pressAmount, _pressTarget, _pressTarget > _pressAmount ? 0.40f : 0.18f);

            if (_rippleActive)
            {
                // 17 ticks take the ripple from 0 to 1.
                _rippleAmount += 0.06f;   // 약 270 ms
                // The ripple is clamped and deactivated, but moving stays true for this tick, so
                // one more repaint runs without the ripple and clears it.
                if (_rippleAmount >= 1f) { _rippleAmount = 1f; _rippleActive = false; }
                moving = true;
            }

            // When neither overlay nor the ripple moved, the timer stops and repaint requests
            // cease.
            if (moving) Invalidate(); else _anim.Stop();
        }

        /// <summary>
        /// Moves value by at most step toward target and reports whether it had to move. Math.Min
        /// and Math.Max land exactly on target, so the equality check ends the easing.
        /// </summary>
        private static bool Approach(ref float value, float target, float step)
        {
            if (value == target) return false;
            if (value < target) value = Math.Min(target, value + step);
            else value = Math.Max(target, value - step);
            return true;
        }

        private void StartAnim()
        {
            // Without a handle nothing starts, and a running timer is left alone, so repeated
            // mouse events do not restart it.
            if (IsHandleCreated && !_anim.Enabled) _anim.Start();
        }

        private GraphicsPath BuildRoundedPath()
        {
            // Uses the full Width and Height, so the right and bottom arcs reach the edge pixels.
            Rectangle r = new Rectangle(0, 0, Width, Height);
            // Used as the arc's bounding size, so the default 8 gives 8×8 quarter-ellipses at the
            // corners.
            int radius = _cornerRadius;
            GraphicsPath path = new GraphicsPath();
            // A radius of zero or less, or one that reaches the width or height, gives a plain
            // rectangle.
            if (radius <= 0 || r.Width <= radius || r.Height <= radius)
            {
                path.AddRectangle(r);
                return path;
            }
            path.AddArc(r.X, r.Y, radius, radius, 180, 90);
            path.AddArc(r.Right - radius, r.Y, radius, radius, 270, 90);
            path.AddArc(r.Right - radius, r.Bottom - radius, radius, radius, 0, 90);
            path.AddArc(r.X, r.Bottom - radius, radius, radius, 90, 90);
            path.CloseAllFigures();
            return path;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // A repaint is enough on resize, because every paint rebuilds the path from the
            // current size.
            Invalidate();
        }
        protected override void OnMouseEnter(EventArgs e) { _hoverTarget = 1f; StartAnim(); base.OnMouseEnter(e); }
        /// <summary>
        /// Leaving also clears the press target, so dragging out while holding the button removes
        /// the dark overlay.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e) { _hoverTarget = 0f; _pressTarget = 0f; StartAnim(); base.OnMouseLeave(e); }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Only the left button starts press and ripple; other buttons go straight to the base
            // handler.
            if (e.Button == MouseButtons.Left)
            {
                _pressTarget = 1f;
                // The click point, in client coordinates, becomes the ripple centre.
                _rippleCenter = e.Location;
                // 클릭 지점에서 가장 먼 모서리까지 닿도록 반지름 상한.
                float maxX = Math.Max(e.X, Width - e.X);
                float maxY = Math.Max(e.Y, Height - e.Y);
                // A click at (10, 5) on a 100×40 button gives maxX 90, maxY 35 and a radius of
                // about 96.6, which reaches the far corner.
                _rippleMaxRadius = (float)Math.Sqrt(maxX * maxX + maxY * maxY);
                // Resetting to 0 makes a new click replace any ripple still running.
                _rippleAmount = 0f;
                _rippleActive = true;
                StartAnim();
            }
            base.OnMouseDown(e);
        }
        /// <summary>
        /// Release only clears the press target; the ripple keeps playing to its end.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e) { _pressTarget = 0f; StartAnim(); base.OnMouseUp(e); }

        // 배경이 밝으면 검정, 어두우면 흰색(기본). hover/ripple 색을 지정하지 않았을 때만 사용.
        private Color AutoContrastColor()
        {
            // Weighted brightness from 0 to 255. BackColor (40, 77, 111) gives about 69.8, which
            // is not above 140, so the result is white.
            double luminance = 0.299 * BackColor.R + 0.587 * BackColor.G + 0.114 * BackColor.B;
            return luminance > 140 ? Color.Black : Color.White;
        }

        /// <summary>
        /// Fills the whole path with color at alpha amount × maxStrength × 255; full hover at
        /// strength 0.16 gives alpha 40.
        /// </summary>
        private static void FillOverlay(Graphics g, GraphicsPath path, Color color, float amount, float maxStrength)
        {
            int alpha = (int)(amount * maxStrength * 255f);
            // Nothing is drawn at zero amount, and values above 255 from strengths over 1 are
            // capped.
            if (alpha <= 0) return;
            if (alpha > 255) alpha = 255;
            using (SolidBrush br = new SolidBrush(Color.FromArgb(alpha, color)))
            {
                g.FillPath(br, path);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Paints during disposal or before the handle exists are skipped.
            if (IsDisposed || Disposing || !IsHandleCreated) return;

            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;

            // --- 둥근 배경 ---
            using (GraphicsPath path = BuildRoundedPath())
            {
                // Clearing to the parent's colour makes the corners outside the rounded path look
                // like the background behind the button.
                if (Parent != null) g.Clear(Parent.BackColor);
                else g.Clear(BackColor);

                using (SolidBrush br = new SolidBrush(BackColor))
                {
                    g.FillPath(br, path);
                }

                // hover 오버레이 (색 지정 시 그 색, 없으면 배경 대비 자동 색)
                Color hoverTint = _hoverColor.IsEmpty ? AutoContrastColor() : _hoverColor;
                // Hover is drawn before press, so a pressed, hovered button shows both overlays
                // stacked.
                FillOverlay(g, path, hoverTint, _hoverAmount, _hoverStrength);
                // press 오버레이: 누르는 동안 어둡게 (PressDarken)
                FillOverlay(g, path, Color.Black, _pressAmount, _pressStrength);
            }

            // --- ripple: 기본은 배경 반대색(밝은 배경=검정/어두운 배경=흰색) ---
            if (_rippleActive && _rippleAmount < 1f)
            {
                // The square root makes the ripple spread fast, then slow: at amount 0.25 the
                // radius is already half the maximum.
                float prog = (float)Math.Sqrt(_rippleAmount);
                float radius = _rippleMaxRadius * prog;

                // Full strength until 0.7, then linear down to zero at 1. Amount 0.85 gives fade
                // 0.5, and with strength 0.5 that makes alpha 63.
                float fade = _rippleAmount < 0.7f ? 1f : 1f - (_rippleAmount - 0.7f) / 0.3f;
                int alpha = (int)(_rippleStrength * 255f * fade);
                // Skips drawing when the ripple is invisible or its radius is still under half a
                // pixel.
                if (alpha > 0 && radius > 0.5f)
                {
                    Color rippleTint = _rippleColor.IsEmpty ? AutoContrastColor() : _rippleColor;
                    using (GraphicsPath clipPath = BuildRoundedPath())
                    {
                        // The current clip is saved so the intersection below limits only the
                        // ripple; it is restored and disposed afterward.
                        Region oldClip = g.Clip;
                        // ripple이 둥근 경로 밖으로 나가지 않게 교차 클립
                        g.SetClip(clipPath, CombineMode.Intersect);
                        using (SolidBrush rb = new SolidBrush(Color.FromArgb(alpha, rippleTint)))
                        {
                            g.FillEllipse(rb, _rippleCenter.X - radius, _rippleCenter.Y - radius, radius * 2f, radius * 2f);
                        }
                        // The edge ring is 1.6 times as opaque as the fill, capped at 255; fill
                        // alpha 63 gives ring alpha 100.
                        int ringAlpha = Math.Min(255, (int)(alpha * 1.6f));
                        using (Pen ring = new Pen(Color.FromArgb(ringAlpha, rippleTint), 2f))
                        {
                            g.DrawEllipse(ring, _rippleCenter.X - radius, _rippleCenter.Y - radius, radius * 2f, radius * 2f);
                        }
                        g.Clip = oldClip;
                        oldClip.Dispose();
                    }
                }
            }

            // 아이콘
            int lift = 0; // 들림 없음
            if (_colorIcon != null)
            {
                // hover/press 강도에 따라 알파를 살짝 올림(0.85 → 1.0)
                float colorBoost = Math.Max(_hoverAmount, _pressAmount);
                // Icon alpha goes from 0.85 at rest to 1.0 at full hover or press, following
                // whichever amount is larger.
                _colorMatrix.Matrix33 = 0.85f + 0.15f * colorBoost;
                _imgAttributes.SetColorMatrix(_colorMatrix);

                // Centres the icon; a 100×40 button with a 24-pixel icon gives dx 38 and dy 8.
                int dx = (Width - _customIconSize) / 2;
                int dy = (Height - _customIconSize) / 2 + lift;
                // With a caption, the icon is placed 8 pixels from the left while the text stays
                // centred across the whole button.
                if (!string.IsNullOrEmpty(Text)) dx = 8;

                g.DrawImage(
                    _colorIcon,
                    new Rectangle(dx, dy, _customIconSize, _customIconSize),
                    0, 0, _colorIcon.Width, _colorIcon.Height,
                    GraphicsUnit.Pixel,
                    _imgAttributes);
            }

            // 텍스트 (lift 적용)
            Rectangle textRect = new Rectangle(0, lift, Width, Height);
            // Text is drawn last, above the overlays, the ripple and the icon.
            TextRenderer.DrawText(g, Text, Font, textRect, ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
