/*
 * Shows one number control that writes GlobalVariables.previewMaxSize on every change, so the next
 * preview uses the new size without any save or apply step.
 */
using System.Windows.Forms;

namespace ifc_photo
{
    /// <summary>
    /// Sets the edge length in pixels of the next photo preview.
    /// </summary>
    public class Form3 : Form
    {
        public readonly NumericUpDown sizeUpDown = new NumericUpDown { Minimum = 0, Maximum = 10000, Increment = 50, Left = 150, Top = 10 };

        public Form3()
        {
            Text = Localizer.form3Name;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            ClientSize = new System.Drawing.Size(280, 45);
            Controls.Add(new Label { Text = Localizer.viewSizeLabelName, Left = 10, Top = 12, Width = 135 });
            // The value is set before the handler is attached, so showing the current size doesn't
            // write it straight back. The control keeps any entry between 0 and 10000.
            sizeUpDown.Value = GlobalVariables.previewMaxSize;
            sizeUpDown.ValueChanged += (sender, e) => GlobalVariables.previewMaxSize = sizeUpDown.Value;
            Controls.Add(sizeUpDown);
        }
    }
}
