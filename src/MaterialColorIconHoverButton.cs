using System;
using System.ComponentModel;
using System.Drawing;

namespace SMU_Auto_Cailbration
{
    /// <summary>
    /// MaterialColorIconButton3 that shows HoverColorIcon instead of ColorIcon while the pointer
    /// is over it (ConnectionButton: 연결 중이면 호버 = 해제 아이콘).
    /// </summary>
    public class MaterialColorIconHoverButton : MaterialColorIconButton3
    {
        private Image _icon;
        private Image _hoverColorIcon;
        private bool _hovering;

        /// <summary>평상시 아이콘. 실제로 그려지는 것은 base.ColorIcon.</summary>
        [Browsable(true), Category("Appearance")]
        public new Image ColorIcon
        {
            get => _icon;
            set { _icon = value; ShowIcon(); }
        }

        [Browsable(true), Category("Appearance")]
        public Image HoverColorIcon
        {
            get => _hoverColorIcon;
            set { _hoverColorIcon = value; ShowIcon(); }
        }

        // Without a hover icon the normal one stays during hover.
        private void ShowIcon()
        {
            base.ColorIcon = _hovering && _hoverColorIcon != null ? _hoverColorIcon : _icon;
        }

        protected override void OnMouseEnter(EventArgs e) { _hovering = true; ShowIcon(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { _hovering = false; ShowIcon(); base.OnMouseLeave(e); }
    }
}
