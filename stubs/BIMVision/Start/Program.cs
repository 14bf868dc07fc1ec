// Stand-in for BIM Vision: starts the stand-in viewer window with the plug-in in ifc_photo.dll and
// loads the model files named on the command line.
using System;
using System.Windows.Forms;

namespace BIMVision
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            var viewer = new Viewer();
            viewer.StartPlugin(typeof(Viewer).Assembly);
            foreach (string path in args)
            {
                viewer.AddIfc(path);
            }
            Application.Run(viewer);
        }
    }
}
