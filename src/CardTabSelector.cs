/*
 * Draws the header strip for a linked TabControl as equal-width cards with rounded top corners,
 * and switches pages on click. OnPaint and OnMouseUp both split the width by
 * BaseTabControl.TabCount, so the card under the pointer is the page that gets selected. Each
 * Appearance property stores its value and calls Invalidate, so a change shows on the next paint.
 */
using MaterialSkin.Controls;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SMU_Auto_Cailbration
{
    public class CardTabSelector : MaterialTabSelector
    {
        /// <summary>
        /// Backing field for the hidden Font property. Inside this class, OnPaint's Font resolves
        /// to this value rather than the base control's font.
        /// </summary>
        private Font _myFont = new Font("Roboto", 15, FontStyle.Regular);
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("탭의 폰트를 설정합니다.")]
        public new Font Font
        {
            get => _myFont; // private 변수를 반환
            set
            {
                _myFont = value; // 사용자가 설정한 값을 저장
                Invalidate();    // 컨트롤 다시 그리기 (디자이너 미리보기용)
            }
        }
        /// <summary>
        /// Passed to GetTabPath as the radius of the two top corners of every card.
        /// </summary>
        private int _cornerRadius = 5;

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Appearance")]
        public int CornerRadius
        {
            get => _cornerRadius;
            set { _cornerRadius = value; Invalidate(); }
        }

        private Color _inactiveTabColor = Color.FromArgb(233, 233, 233);
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Appearance")]
        public Color InactiveTabColor
        {
            get => _inactiveTabColor;
            set { _inactiveTabColor = value; Invalidate(); }
        }

        private Color _activeTabColor = Color.White;
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Appearance")]
        public Color ActiveTabColor
        {
            get => _activeTabColor;
            set { _activeTabColor = value; Invalidate(); }
        }

        public CardTabSelector()
        {
            Height = 48;
            BackColor = Color.FromArgb(206, 206, 206);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            // Clearing first lets BackColor show wherever no card is drawn, such as the area cut
            // away by the rounded top corners.
            g.Clear(BackColor);

            // With no linked control or no pages there is nothing to divide the width by, so only
            // the cleared backdrop remains.
            if (BaseTabControl == null || BaseTabControl.TabCount == 0) return;

            int tabCount = BaseTabControl.TabCount;
            // SelectedIndex can be -1, in which case no card matches and every card takes the
            // inactive colour.
            int selectedIdx = BaseTabControl.SelectedIndex;
            // Float division keeps the cards spanning the full width; Width 301 with 3 pages gives
            // cards 100.33 pixels wide.
            float tabWidth = (float)Width / tabCount;

            // 라운드 처리만 그림
            for (int i = 0; i < tabCount; i++)
            {
                bool isSelected = (i == selectedIdx);
                RectangleF tabRect = new RectangleF(i * tabWidth, 0, tabWidth, Height);

                // 탭 배경
                using (GraphicsPath path = GetTabPath(tabRect, _cornerRadius))
                {
                    Color color = isSelected ? _activeTabColor : _inactiveTabColor;
                    using (SolidBrush brush = new SolidBrush(color))
                    {
                        g.FillPath(brush, path);
                    }

                    // 선택된 탭 하단 바
                    if (isSelected)
                    {
                        using (SolidBrush indicatorBrush = new SolidBrush(_activeTabColor))
                        {
                            // Fills a strip starting two pixels above the bottom edge across the
                            // selected card, in the active card colour.
                            g.FillRectangle(indicatorBrush, tabRect.X, Height - 2, tabRect.Width, 5);
                        }
                    }
                }

                // 텍스트 그리기
                string text = BaseTabControl.TabPages[i].Text;
                // Captions are black for both selected and unselected cards.
                Color textColor = Color.Black;

                using (StringFormat sf = new StringFormat())
                {
                    sf.Alignment = StringAlignment.Center;
                    sf.LineAlignment = StringAlignment.Center;
                    using (SolidBrush textBrush = new SolidBrush(textColor))
                    {
                        // Centred both ways inside the card rectangle, which also bounds any
                        // wrapping of long captions.
                        g.DrawString(text, Font, textBrush, tabRect, sf);
                    }
                }
            }
        }

        // 둥근 모서리 경로 생성
        private GraphicsPath GetTabPath(RectangleF rect, int radius)
        {
            GraphicsPath path = new GraphicsPath();
            // The radius doubles into the arc's bounding size: CornerRadius 5 gives 10×10
            // quarter-ellipses.
            float diameter = radius * 2;
            // A zero or negative radius falls back to a one-pixel diameter, so each arc keeps a
            // positive size.
            if (diameter <= 0) diameter = 1;

            path.AddArc(rect.X, rect.Y, diameter, diameter, 180, 90);
            path.AddArc(rect.Right - diameter - 1, rect.Y, diameter, diameter, 270, 90);
            // Only the top two corners are rounded; the bottom is a straight edge, and
            // CloseAllFigures joins it back to the first arc.
            path.AddLine(rect.Right, rect.Bottom, rect.X, rect.Bottom);
            path.CloseAllFigures();
            return path;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (BaseTabControl == null || BaseTabControl.TabCount == 0) return;

            float tabWidth = (float)ClientRectangle.Width / BaseTabControl.TabCount;
            // Uses the same division as OnPaint: Width 300 with 3 pages gives 100-pixel cards, so
            // a release at X 250 selects index 2.
            int clickedIndex = (int)Math.Floor(e.X / tabWidth);

            // A release left of or beyond the control while the mouse is captured yields an index
            // below 0 or at least TabCount, and is ignored.
            if (clickedIndex >= 0 && clickedIndex < BaseTabControl.TabCount)
            {
                // The selection change is posted to the UI message loop, so it runs after
                // OnMouseUp has returned.
                BeginInvoke(new Action(() =>
                {
                    BaseTabControl.SelectedIndex = clickedIndex;
                    Invalidate();
                }));
            }
        }
    }
}
