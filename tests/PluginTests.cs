/*
 * Drives the plug-in through the Helpers viewer and checks several behaviours: the ribbon's
 * captions, images and tooltip; the schema and path kept on model load; the Form2 preview shown
 * when a photo marker is selected; relinking after photos move; Magick.NET scaling of an AVIF
 * photo; and the Load last button. Each test builds its own Helpers inside a using block.
 */
using System.IO;
using System.Linq;
using ImageMagick;
using System.Windows.Forms;
using Xunit;

namespace ifc_photo.Tests
{
    /// <summary>
    /// The plug-in as the stand-in viewer starts it: its ribbon, model load, the photo of a
    /// selected marker and the load-last button.
    /// </summary>
    public class PluginTests
    {
        [Fact]
        public void OnLoadPutsSixControlsOnTheRibbonCaptionedFromLangEn()
        {
            using (var helpers = new Helpers())
            {
                var ribbon = helpers.Viewer.RibbonControls;
                // Tests in both classes reach controls by index in this order, for example 1 for
                // Load last and 5 for Move markers.
                Assert.Equal(new[] { "Photography", "Load last", "Show picture", "Photo size", "Save moves", "Move markers" }, ribbon.Select(control => control.Text));
                Assert.Equal("Move the selected markers", helpers.Viewer.Hints.GetToolTip(ribbon[5]));
                // Every control that is not a check box must carry an image. Index 2, Show
                // picture, is a check box and starts checked.
                Assert.All(ribbon.Where(control => !(control is CheckBox)), control => Assert.NotNull(((ButtonBase)control).Image));
                Assert.True(((CheckBox)ribbon[2]).Checked);
                Assert.Equal("Photo link", Localizer.linkPropertyName);
            }
        }

        [Fact]
        public void ModelLoadReadsTheSchemaAndThePath()
        {
            using (var helpers = new Helpers())
            {
                string model = helpers.Write("model.ifc", Helpers.MillimetreModel);
                helpers.Viewer.LoadIfc(model);
                // MillimetreModel must be read as an IFC2X3 file, and its path must become
                // IfcFilePath.
                Assert.Equal("IFC2X3", GlobalVariables.ifcVersion);
                Assert.Equal(model, GlobalVariables.IfcFilePath);
            }
        }

        [Fact]
        public void SelectingAPhotoMarkerShowsItsPhoto()
        {
            using (var helpers = new Helpers())
            {
                string photo = helpers.Photo("a.jpg", 50.087);
                helpers.Viewer.LoadIfc(helpers.Write("model.ifc", Helpers.PhotoModel(photo)));
                helpers.Select("Photo");
                Form2 preview = helpers.Open<Form2>();
                Assert.True(preview.Visible);
                Assert.Equal("Photo", preview.Text);
                // The preview must show the test photo at a width of 64.
                Assert.Equal(64, ((PictureBox)preview.Controls[0]).Image.Width);

                helpers.Select("Site");
                // Selecting a non-photo object must leave no Form2 open.
                Assert.Empty(Application.OpenForms.OfType<Form2>());
            }
        }

        [Fact]
        public void MovedPhotosAreRelinkedToTheFolderChosenEachTime()
        {
            using (var helpers = new Helpers())
            {
                string folder = Path.GetDirectoryName(helpers.Photo("a.jpg", 50));
                helpers.Photo("b.jpg", 50);
                GlobalVariables.selectedPath = folder;
                string model = helpers.Write("model.ifc", Helpers.PhotoModel(Path.Combine(folder, "a.jpg"), Path.Combine(folder, "b.jpg")));
                helpers.Viewer.LoadIfc(model);
                foreach (string marker in new[] { "Photo", "Photo 2" })
                {
                    string moved = Path.Combine(helpers.Folder, "photos of " + marker);
                    // The folder is renamed on every pass, so the stored links always point at a
                    // folder that no longer exists.
                    Directory.Move(folder, moved);
                    folder = moved;
                    // Selecting the marker must first ask for the folder, answered with the new
                    // location. It must then save straight back into the model file itself.
                    Assert.Equal(new[] { "Select the photo folder.", "IFC file saved: " + model }, Helpers.Answer(() => helpers.Select(marker), folder));
                    // Both links must be rewritten to the new folder, joined to the file name with
                    // a forward slash, even though only one marker was selected.
                    Assert.Equal(new[]
                    {
                        "#34=IFCPROPERTYSINGLEVALUE('Photo link',$,IFCURIREFERENCE('" + folder + "/a.jpg'),$);",
                        "#44=IFCPROPERTYSINGLEVALUE('Photo link',$,IFCURIREFERENCE('" + folder + "/b.jpg'),$);"
                    }, IfcWriter.GetPhotoLinkLines(IfcWriter.GetInterestLines(File.ReadAllText(model))));
                    // The preview must open from the relinked path.
                    Assert.Equal(64, ((PictureBox)helpers.Open<Form2>().Controls[0]).Image.Width);
                }
            }
        }

        [Fact]
        public void AnAvifPhotoIsShrunkToThePreviewSizeThroughMagickNet()
        {
            using (var helpers = new Helpers())
            {
                string photo = Path.Combine(helpers.Folder, "a.avif");
                // A 1200 by 800 AVIF is written so that its preview is expected at 600 wide, and
                // the preview form at 600 wide too.
                using (var image = new MagickImage(MagickColors.Blue, 1200, 800))
                {
                    image.Write(photo, MagickFormat.Avif);
                }
                helpers.Viewer.LoadIfc(helpers.Write("model.ifc", Helpers.PhotoModel(photo)));
                helpers.Select("Photo");
                Form2 preview = helpers.Open<Form2>();
                Assert.Equal(600, ((PictureBox)preview.Controls[0]).Image.Width);
                Assert.Equal(600, preview.Width);
            }
        }

        [Fact]
        public void LoadLastOpensTheLastFileThenAddsIt()
        {
            using (var helpers = new Helpers())
            {
                GlobalVariables.lastIfcFilePath = helpers.Write("last.ifc", Helpers.MillimetreModel);
                // The first click must load the last file as the only model.
                Helpers.Click(helpers.Viewer.RibbonControls[1]);
                Assert.Equal(new[] { GlobalVariables.lastIfcFilePath }, helpers.Viewer.Models.Select(model => model.Path));
                // A second click must add another model rather than replace the first.
                Helpers.Click(helpers.Viewer.RibbonControls[1]);
                Assert.Equal(2, helpers.Viewer.Models.Count);
            }
        }
    }
}
