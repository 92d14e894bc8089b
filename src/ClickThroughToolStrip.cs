using System;
using System.Windows.Forms;

namespace SMU_Auto_Cailbration
{
    /// <summary>
    /// A ToolStrip that reacts to the first click even while its window is inactive, by forwarding
    /// that click to an item on a nested ToolStrip.
    /// </summary>
    public class ClickThroughToolStrip : ToolStrip
    {
        private const int WM_MOUSEACTIVATE = 0x0021; // 33
        private const int MA_ACTIVATE = 1;

        protected override void WndProc(ref Message m)
        {
            // Mouse-activate is handled here and never reaches the base WndProc. A click that
            // lands directly on this strip, rather than on a nested strip, triggers no item.
            if (m.Msg == WM_MOUSEACTIVATE)
            {
                m.Result = (IntPtr)MA_ACTIVATE; // Prevent Windows from stealing focus on click

                // Manually determine which item was clicked based on the mouse position
                var mousePos = this.PointToClient(Control.MousePosition);
                // Only a direct child control under the cursor is found. Items belonging to this
                // strip itself are not searched.
                var child = GetChildAtPoint(mousePos);

                // If the click lands on a nested ToolStrip (like SourceMeasureUnitToolStrip)
                if (child is ToolStrip innerStrip)
                {
                    foreach (ToolStripItem item in innerStrip.Items)
                    {
                        // The item bounds are in the inner strip's coordinates, so the cursor is
                        // converted into that strip's space before testing.
                        if (item.Bounds.Contains(innerStrip.PointToClient(Control.MousePosition)))
                        {
                            // Delay the click slightly to simulate "Wait for Focus" behavior
                            this.BeginInvoke(new Action(() => item.PerformClick()));
                            // Only the first item that contains the point is clicked.
                            break;
                        }
                    }
                }
            }
            else
            {
                // All other messages go through normal ToolStrip handling.
                base.WndProc(ref m);
            }
        }
    }
}
