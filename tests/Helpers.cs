/*
 * Each Helpers gets a folder of its own under the temporary path, with XDG_CONFIG_HOME pointed
 * into it, and a freshly shown Viewer with the plug-in started. It then supplies model text, JPEG
 * photos with EXIF GPS tags, selection by object name, clicks and answers to modal dialogs.
 * Dispose closes every open form, so no window outlives its test. Tests run one at a time, as the
 * assembly attribute sets, because they share GlobalVariables and Application.OpenForms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BIMVision;
using ImageMagick;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ifc_photo.Tests
{
    /// <summary>
    /// Starts the stand-in viewer with the plug-in as its start program does, in a folder of its
    /// own, and answers the modal dialogs that the plug-in opens.
    /// </summary>
    internal class Helpers : IDisposable
    {
        /// <summary>
        /// The site #20 becomes a viewer object because its sixth attribute #19 is a local
        /// placement, and #13 becomes one because it is an IFCPROJECT.
        /// </summary>
        public const string MillimetreModel = ModelData + "ENDSEC;\nEND-ISO-10303-21;";

        /// <summary>
        /// Carries no trailer, so PhotoModel can append markers before ENDSEC; the length unit #1
        /// is millimetres and is named by the assignment #3.
        /// </summary>
        private const string ModelData = @"ISO-10303-21;
HEADER;
FILE_DESCRIPTION(('ViewDefinition [CoordinationView]'),'2;1');
FILE_NAME('model.ifc','2026-12-01T10:00:00',(''),(''),'','','');
FILE_SCHEMA(('IFC2X3'));
ENDSEC;
DATA;
#1=IFCSIUNIT(*,.LENGTHUNIT.,.MILLI.,.METRE.);
#2=IFCSIUNIT(*,.AREAUNIT.,$,.SQUARE_METRE.);
#3=IFCUNITASSIGNMENT((#1,#2));
#10=IFCCARTESIANPOINT((0.,0.,0.));
#11=IFCAXIS2PLACEMENT3D(#10,$,$);
#12=IFCGEOMETRICREPRESENTATIONCONTEXT($,'Model',3,1.E-05,#11,$);
#13=IFCPROJECT('0YvctVUKr0kugbFTf53O9L',$,'Test project',$,$,$,$,(#12),#3);
#17=IFCCARTESIANPOINT((1500.,-250.5,10.));
#18=IFCAXIS2PLACEMENT3D(#17,$,$);
#19=IFCLOCALPLACEMENT($,#18);
#20=IFCSITE('2hQBAVPOr5VxhS3Jl0O47h',$,'Site',$,$,#19,$,$,.ELEMENT.,$,$,$,$,$);
#21=IFCRELAGGREGATES('1kTvXnbbzCWw8lcMd1dR4o',$,$,$,#13,(#20));
";

        /// <summary>
        /// The millimetre model with a marker per photo, named Photo, Photo 2, ..., whose first
        /// property links the photo.
        /// </summary>
        public static string PhotoModel(params string[] photoPaths)
        {
            string markers = "";
            for (int i = 0; i < photoPaths.Length; i++)
            {
                // Each marker takes ten statement numbers from 30 up, past the base model's
                // highest, #21; for example, marker 0 uses #30 to #36, with its placement relative
                // to the site's #19.
                int id = 30 + 10 * i;
                // The link goes through Form1.RepairLinkString, so backslashes, apostrophes and
                // letters such as č stay valid inside the STEP string.
                markers += $@"#{id}=IFCCARTESIANPOINT((100.,200.,300.));
#{id + 1}=IFCAXIS2PLACEMENT3D(#{id},$,$);
#{id + 2}=IFCLOCALPLACEMENT(#19,#{id + 1});
#{id + 3}=IFCBUILDINGELEMENTPROXY('3hQBAVPOr5VxhS3Jl0O4{i}h',$,'{(i == 0 ? "Photo" : "Photo " + (i + 1))}',$,$,#{id + 2},$,$,$);
#{id + 4}=IFCPROPERTYSINGLEVALUE('Photo link',$,IFCURIREFERENCE('{Form1.RepairLinkString(photoPaths[i])}'),$);
#{id + 5}=IFCPROPERTYSET('1hQBAVPOr5VxhS3Jl0O4{i}h',$,'IFC Photo',$,(#{id + 4}));
#{id + 6}=IFCRELDEFINESBYPROPERTIES('0hQBAVPOr5VxhS3Jl0O4{i}h',$,$,$,(#{id + 3}),#{id + 5});
";
            }
            return ModelData + markers + "ENDSEC;\nEND-ISO-10303-21;";
        }

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "ifc_photo_tests", Guid.NewGuid().ToString("N"));
        public readonly Viewer Viewer = new Viewer();

        public Helpers()
        {
            Directory.CreateDirectory(Folder);
            // On Linux, the application-data folder that Environment.GetFolderPath gives follows
            // XDG_CONFIG_HOME, so settings stored there go into this test's folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "config"));
            // Showing the viewer puts it in Application.OpenForms, which Open and Dispose walk.
            Viewer.Show();
            Viewer.StartPlugin(typeof(Viewer).Assembly);
        }

        public string Write(string name, string text)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// A JPEG with the GPS tags given; a null latitude leaves all of them out.
        /// </summary>
        public string Photo(string name, double? latitude, double longitude = 0, double? direction = null)
        {
            string path = Path.Combine(Folder, "photos", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var image = new MagickImage(MagickColors.Red, 64, 48))
            {
                var exif = new ExifProfile();
                exif.SetValue(ExifTag.Software, "test");
                // Latitude and longitude are always tagged north and east, with altitude 250.5
                // (2505/10) and time 14:05:30.
                if (latitude != null)
                {
                    exif.SetValue(ExifTag.GPSLatitude, Degrees(latitude.Value));
                    exif.SetValue(ExifTag.GPSLatitudeRef, "N");
                    exif.SetValue(ExifTag.GPSLongitude, Degrees(longitude));
                    exif.SetValue(ExifTag.GPSLongitudeRef, "E");
                    exif.SetValue(ExifTag.GPSAltitude, new Rational(2505, 10));
                    exif.SetValue(ExifTag.GPSTimestamp, new[] { new Rational(14, 1), new Rational(5, 1), new Rational(30, 1) });
                }
                if (direction != null)
                {
                    exif.SetValue(ExifTag.GPSImgDirection, new Rational(direction.Value));
                }
                image.SetProfile(exif);
                image.Write(path, MagickFormat.Jpeg);
            }
            return path;
        }

        private static Rational[] Degrees(double value)
        {
            // Keeps six decimals as whole degrees with zero minutes and seconds: 50.123456 becomes
            // 50123456/1000000.
            return new[] { new Rational((uint)Math.Round(value * 1000000), 1000000), new Rational(0, 1), new Rational(0, 1) };
        }

        public void Select(params string[] names)
        {
            foreach (ListViewItem item in Viewer.ObjectList.Items)
            {
                // Setting Selected raises the list's SelectedIndexChanged, so the viewer rebuilds
                // its selection and fires SelectionChanged; items not named are deselected.
                item.Selected = names.Contains(item.Text);
            }
        }

        public static void Click(Control control)
        {
            // OnClick is protected, so reflection calls it to raise Click directly, without the
            // visibility and enabled checks that PerformClick makes.
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
        }

        public T Open<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().Single();
        }

        /// <summary>
        /// Runs the action; each file or folder dialog it opens gets the next path, and each message
        /// box is closed. Gives the texts of the message boxes.
        /// </summary>
        public static List<string> Answer(Action action, params string[] paths)
        {
            var messages = new List<string>();
            var answers = new Queue<string>(paths);
            // A Windows Forms timer ticks only while messages are pumped, here inside the modal
            // loop of a dialog the action opens, so the handler sees that dialog while the action
            // is blocked on it.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList())
                    {
                        // A modal form with a private msgbox_text field is treated as a message
                        // box: its text is recorded and the box is closed.
                        FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                        if (text != null)
                        {
                            messages.Add((string)text.GetValue(dialog));
                            dialog.Close();
                        }
                        else if (answers.Count > 0)
                        {
                            // A folder dialog is recognised by a private owner field holding the
                            // FolderBrowserDialog; any other dialog is treated as a file dialog
                            // and gets the path in its editable combo box.
                            var folders = dialog.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(dialog) as FolderBrowserDialog;
                            if (folders != null)
                            {
                                folders.SelectedPath = answers.Dequeue();
                            }
                            else
                            {
                                dialog.Controls.OfType<ComboBox>().First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text = answers.Dequeue();
                            }
                            dialog.AcceptButton.PerformClick();
                        }
                        else
                        {
                            // With no paths left, the dialog is closed unanswered.
                            dialog.Close();
                        }
                    }
                };
                timer.Start();
                action();
            }
            return messages;
        }

        public void Dispose()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                // Disposing every open form, plug-in windows included, keeps one test's forms out
                // of the next test's Open.
                form.Dispose();
            }
            Viewer.Dispose();
        }
    }
}
