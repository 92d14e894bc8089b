/*
 * Provides a double-buffered Panel whose background colour is preset in its constructor.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SMU_Auto_Cailbration
{
    public class FullWidthDockPanel : Panel
    {
        public FullWidthDockPanel()
        {
            DoubleBuffered = true;
            BackColor = Color.FromArgb(40, 77, 111); // 패널 배경 색
        }
    }
}
