// Stand-in for MaterialSkin's MaterialTabControl: a TabControl whose pages fill it, headers being drawn by a MaterialTabSelector.
using System.Drawing;
using System.Windows.Forms;

namespace MaterialSkin.Controls
{
    public class MaterialTabControl : TabControl
    {
        // 탭 머리 영역 없이 페이지가 컨트롤 전체를 차지한다.
        public override Rectangle DisplayRectangle => ClientRectangle;
    }
}
