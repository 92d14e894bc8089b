/*
 * Starts the Windows Forms application with visual styles on and GDI text rendering, then runs the
 * Main form.
 */
using System;
using System.Windows.Forms;

namespace SMU_Auto_Cailbration
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Main());
        }
    }
}
