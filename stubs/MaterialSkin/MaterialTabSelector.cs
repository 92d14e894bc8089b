// Stand-in for MaterialSkin's MaterialTabSelector: a Control tied to a MaterialTabControl that repaints when its pages or selection change.
using System;
using System.Windows.Forms;

namespace MaterialSkin.Controls
{
    /// <summary>
    /// Draws no tabs and selects none on click, unlike MaterialSkin's selector.
    /// </summary>
    public class MaterialTabSelector : Control
    {
        private MaterialTabControl _baseTabControl;

        public MaterialTabControl BaseTabControl
        {
            get => _baseTabControl;
            set
            {
                if (_baseTabControl != null)
                {
                    _baseTabControl.SelectedIndexChanged -= OnBaseChanged;
                    _baseTabControl.ControlAdded -= OnBaseChanged;
                    _baseTabControl.ControlRemoved -= OnBaseChanged;
                }
                _baseTabControl = value;
                if (_baseTabControl != null)
                {
                    _baseTabControl.SelectedIndexChanged += OnBaseChanged;
                    _baseTabControl.ControlAdded += OnBaseChanged;
                    _baseTabControl.ControlRemoved += OnBaseChanged;
                }
                Invalidate();
            }
        }

        private void OnBaseChanged(object sender, EventArgs e)
        {
            Invalidate();
        }
    }
}
