/*
 * Defines a button that cannot take keyboard focus and never draws focus cues.
 */
using System.Windows.Forms;

namespace SMU_Auto_Cailbration
{
    public class NoFocusButton : Button
    {
        public NoFocusButton()
        {
            this.SetStyle(ControlStyles.Selectable, false);
        }

        protected override bool ShowFocusCues => false;
    }
}
