// Stand-in for MaterialSkin's MaterialButton: a plain Button with the two members src/ sets; it paints nothing of its own.
using System.Drawing;
using System.Windows.Forms;

namespace MaterialSkin.Controls
{
    public class MaterialButton : Button
    {
        public Image Icon { get; set; }

        public bool DrawShadows { get; set; }
    }
}
