using System.Drawing;
using System.Windows.Forms;

namespace ifc_photo
{
    /// <summary>
    /// The photo preview; ImageLoader sizes the window to the image it shows.
    /// </summary>
    public class Form2 : Form
    {
        private readonly PictureBox pictureBox = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.StretchImage };

        public Form2()
        {
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            Controls.Add(pictureBox);
        }

        public void SetImage(Image image)
        {
            pictureBox.Image = image;
        }
    }
}
