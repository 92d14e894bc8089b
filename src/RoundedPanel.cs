using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SMU_Auto_Cailbration
{
    /// <summary>
    /// Panel clipped to a rounded rectangle through Region, with BackColor filled inside the same
    /// path.
    /// </summary>
    public class RoundedPanel : Panel
    {
        private int _radius = 15;

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("모서리의 둥근 정도를 설정합니다.")]
        public int Radius
        {
            get => _radius;
            set
            {
                _radius = value;
                // Clearing the cached size forces EnsureRegion to rebuild even though Size is
                // unchanged.
                _regionSize = Size.Empty;              // 모양 캐시 무효화(다시 만들기)
                EnsureRegion();
                Invalidate();
            }
        }

        // Region은 크기가 바뀔 때 한 번만 만들도록 마지막 크기를 캐싱.
        // Paint 경로에서 모양/리전을 만들지 않아 최대화 중 재계산·무효화가 발생하지 않음.
        private Size _regionSize = Size.Empty;

        public RoundedPanel()
        {
            DoubleBuffered = true;
            BackColor = System.Drawing.Color.White; // 패널 배경색
        }

        private GraphicsPath BuildPath()
        {
            GraphicsPath path = new GraphicsPath();
            int diameter = _radius * 2;
            // Diameter is clamped to the shorter side so the arcs fit, e.g. Radius 15 on a 20 px
            // tall panel gives diameter 20.
            if (diameter > Width) diameter = Width;
            if (diameter > Height) diameter = Height;
            if (diameter <= 0) diameter = 1;

            path.AddArc(0, 0, diameter, diameter, 180, 90);
            // The -1 keeps the right and bottom arcs inside the last pixel column and row.
            path.AddArc(Width - diameter - 1, 0, diameter, diameter, 270, 90);
            path.AddArc(Width - diameter - 1, Height - diameter - 1, diameter, diameter, 0, 90);
            path.AddArc(0, Height - diameter - 1, diameter, diameter, 90, 90);
            path.CloseAllFigures();
            return path;
        }

        private void EnsureRegion()
        {
            // No region before the handle exists or at 3 px or less. OnHandleCreated and
            // OnSizeChanged call again later.
            if (!IsHandleCreated || Width <= 3 || Height <= 3) return;
            if (Size == _regionSize) return;                 // 크기가 그대로면 재사용
            _regionSize = Size;
            // The previous Region is disposed only after the new one is assigned.
            Region old = Region;
            using (GraphicsPath path = BuildPath())
            {
                Region = new Region(path);
            }
            old?.Dispose();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            EnsureRegion();   // 디자이너/최대화 도중 크기가 바뀌면 모양을 맞춘다
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            EnsureRegion();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // 크기가 작으면 그리지 않음 (초기화 단계 보호)
            if (Width <= 3 || Height <= 3) return;

            EnsureRegion();   // 크기 변경 시에만 실제로 갱신 (Paint마다 하지 않음)

            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // 둥근 경로 안쪽만 배경색으로 채움
            using (GraphicsPath path = BuildPath())
            using (SolidBrush brush = new SolidBrush(BackColor))
            {
                g.FillPath(brush, path);
            }
            base.OnPaint(e);   // Paint 이벤트 구독자가 그 위에 그린다
        }
    }
}
