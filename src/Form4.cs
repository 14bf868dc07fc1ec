/*
 * Reads three offsets from text fields and asks MyPlugin to move the selected objects by them,
 * then zoom to them and redraw. All three fields must parse under Form1.TryReadNumber's
 * invariant-culture rules before anything moves. There is no separate apply step: each click sends
 * the current field values.
 */
using System;
using System.Windows.Forms;

namespace ifc_photo
{
    /// <summary>
    /// Moves the selected markers by an offset in metres.
    /// </summary>
    public class Form4 : Form
    {
        public readonly TextBox xTextBox = new TextBox { Text = "0", Left = 150, Top = 10, Width = 80 };
        public readonly TextBox yTextBox = new TextBox { Text = "0", Left = 240, Top = 10, Width = 80 };
        public readonly TextBox zTextBox = new TextBox { Text = "0", Left = 150, Top = 40, Width = 80 };
        public readonly Button offsetButton = new Button { Left = 150, Top = 70, Width = 170 };

        public Form4()
        {
            Text = Localizer.form4Name;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            ClientSize = new System.Drawing.Size(335, 105);
            Controls.Add(new Label { Text = Localizer.sideShiftLabelName + " [m]", Left = 10, Top = 12, Width = 135 });
            Controls.Add(new Label { Text = Localizer.elevationShiftLabelName + " [m]", Left = 10, Top = 42, Width = 135 });
            offsetButton.Text = Localizer.offsetButtonText;
            offsetButton.Click += OffsetButtonClick;
            Controls.AddRange(new Control[] { xTextBox, yTextBox, zTextBox, offsetButton });
        }

        private void OffsetButtonClick(object sender, EventArgs e)
        {
            // The fields start at "0". A blank field, or one using a decimal comma, fails here,
            // and nothing moves.
            if (!Form1.TryReadNumber(xTextBox, out double x) || !Form1.TryReadNumber(yTextBox, out double y) || !Form1.TryReadNumber(zTextBox, out double z))
            {
                MessageBox.Show(Localizer.nonValidNumberFormat);
                return;
            }
            try
            {
                // SetOffset runs before the zoom and redraw, so these show the moved objects. An
                // exception from any of the three calls is logged after the user sees the message.
                MyPlugin.SetOffset(x, y, z);
                MyPlugin.ZoomToSelected();
                MyPlugin.Invalidate();
            }
            catch (Exception ex)
            {
                // With nothing selected the viewer has no object to zoom to.
                MessageBox.Show(Localizer.selectObjectAlert);
                Logger.LogMessage(ex.ToString());
            }
        }
    }
}
