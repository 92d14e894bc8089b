using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SMU_Auto_Cailbration
{
    /// <summary>
    /// 테두리 없는 창에서 도킹된 자식 컨트롤이 가장자리를 덮고 있어도 가장자리 드래그로 크기를 바꿀 수
    /// 있게 하는 메시지 필터. The form's own WM_NCHITTEST only sees points over the form itself;
    /// this catches mouse messages of its children within the same 8 px band, shows the resize
    /// cursor and hands a press to Windows as a non-client border press. Only while the window is
    /// Normal and not filling the work area (fake maximize).
    /// </summary>
    public class EdgeResizeFilter : IMessageFilter
    {
        private const int WM_MOUSEMOVE = 0x0200, WM_LBUTTONDOWN = 0x0201, WM_NCLBUTTONDOWN = 0x00A1;
        private const int Grip = 8;   // Main.WndProc 의 리사이즈 띠 두께와 같게

        private readonly Form _form;

        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        public EdgeResizeFilter(Form form)
        {
            _form = form;
        }

        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg != WM_MOUSEMOVE && m.Msg != WM_LBUTTONDOWN) return false;
            if (_form.IsDisposed || !_form.IsHandleCreated || _form.WindowState != FormWindowState.Normal) return false;
            if (_form.Bounds == Screen.FromControl(_form).WorkingArea) return false;   // 가짜 최대화
            // Messages of the form itself are left to its WM_NCHITTEST handling.
            Control c = Control.FromChildHandle(m.HWnd);
            if (c == null || c == _form || c.FindForm() != _form) return false;

            int hit = HitTest(_form.PointToClient(Cursor.Position));
            if (hit == 0) return false;
            if (m.Msg == WM_MOUSEMOVE)
            {
                Cursor.Current = CursorOf(hit);
                return false;
            }
            ReleaseCapture();
            SendMessage(_form.Handle, WM_NCLBUTTONDOWN, (IntPtr)hit, IntPtr.Zero);
            return true;
        }

        // Same codes and corner priority as Main.WndProc.
        private int HitTest(Point c)
        {
            int w = _form.ClientSize.Width, h = _form.ClientSize.Height;
            bool left = c.X <= Grip, right = c.X >= w - Grip, top = c.Y <= Grip, bottom = c.Y >= h - Grip;
            if (left && top) return 13;       // HTTOPLEFT
            if (right && top) return 14;      // HTTOPRIGHT
            if (left && bottom) return 16;    // HTBOTTOMLEFT
            if (right && bottom) return 17;   // HTBOTTOMRIGHT
            if (left) return 10;              // HTLEFT
            if (right) return 11;             // HTRIGHT
            if (top) return 12;               // HTTOP
            if (bottom) return 15;            // HTBOTTOM
            return 0;
        }

        private static Cursor CursorOf(int hit)
        {
            switch (hit)
            {
                case 10: case 11: return Cursors.SizeWE;
                case 12: case 15: return Cursors.SizeNS;
                case 13: case 17: return Cursors.SizeNWSE;
                default: return Cursors.SizeNESW;
            }
        }
    }
}
