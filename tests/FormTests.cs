/*
 * Drives the plug-in's windows through the ribbon controls it created in the viewer, in their
 * creation order: index 0 opens Form1, 2 is the show-picture check box, 3 opens Form3, 4 saves a
 * moved copy of the model and 5 opens Form4. Each test builds its own Helpers, writes a generated
 * model, selects objects by name and reads results from the forms, the viewer and the static
 * GlobalVariables. Because GlobalVariables is static, its values carry over from one test to the
 * next. Dialogs and message boxes are answered through Helpers.Answer.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ifc_photo.Tests
{
    /// <summary>
    /// The plug-in's windows as its ribbon opens them, and the rules they rest on.
    /// </summary>
    public class FormTests
    {
        /// <summary>
        /// Open fails unless the click left exactly one Form1 open.
        /// </summary>
        private static Form1 OpenForm1(Helpers helpers)
        {
            Helpers.Click(helpers.Viewer.RibbonControls[0]);
            return helpers.Open<Form1>();
        }

        [Fact]
        public void UnitsAndRelativeCoordinatesComeFromTheLoadedModel()
        {
            using (var helpers = new Helpers())
            {
                // The millimetre model's site sits at (1500, -250.5, 10) through #17, #18 and #19,
                // and the relative-coordinate fields must show those numbers unchanged, in
                // millimetres.
                helpers.Viewer.LoadIfc(helpers.Write("model.ifc", Helpers.MillimetreModel));
                Form1 form = OpenForm1(helpers);
                Assert.True(form.Visible);
                // Before the units button is pressed, the combo box still shows m although a model
                // is loaded.
                Assert.Equal("m", form.unitComboBox.SelectedItem);

                Helpers.Click(form.unitsButton);
                Helpers.Click(form.relCoordButton);
                Assert.Equal("mm", form.unitComboBox.SelectedItem);
                // Millimetres give a coefficient of 1000, the number of model units in a metre.
                Assert.Equal(".MILLI.", GlobalVariables.prefix);
                Assert.Equal(1000, GlobalVariables.unitCoefficient);
                Assert.Equal(new[] { "1500", "-250.5", "10" }, new[] { form.relCoordXTextBox.Text, form.relCoordYTextBox.Text, form.relCoordZTextBox.Text });
            }
        }

        [Fact]
        public void UnitsButtonWithoutAModelAsksForTheUnit()
        {
            using (var helpers = new Helpers())
            {
                // With no model path, the units button only shows a message and leaves the unit at
                // m.
                GlobalVariables.IfcFilePath = null;
                Form1 form = OpenForm1(helpers);
                Assert.Equal(new[] { "Set the length unit." }, Helpers.Answer(() => Helpers.Click(form.unitsButton)));
                Assert.Equal("m", GlobalVariables.lengthUnit);
            }
        }

        [Fact]
        public void ClosingForm1AppliesItsValuesUnlessANumberIsWrong()
        {
            using (var helpers = new Helpers())
            {
                Form1 form = OpenForm1(helpers);
                // Closing hides Form1 rather than disposing it, as the later Assert.Same shows,
                // and copies its fields into GlobalVariables.
                Assert.Equal(1, form.colorUpDown.Value);
                form.colorUpDown.Value = 5;
                form.exifElevationCheckBox.Checked = false;
                form.Close();
                Assert.False(form.Visible);
                // The test expects colour 5 to give the normalized triple (0, 0, 1), and an
                // unchecked EXIF elevation box to make the altitude user defined.
                Assert.Equal(new double[] { 0, 0, 1 }, GlobalVariables.normalizedRgbValues);
                Assert.True(GlobalVariables.userDefinedAltitude);

                Assert.Same(form, OpenForm1(helpers));
                // A comma is not accepted as a decimal point: "3,5" brings a message, Form1 stays
                // open and the cube length stays at 3.
                form.sizeTextBox.Text = "3,5";
                Assert.Equal(new[] { "Enter a valid number." }, Helpers.Answer(() => form.Close()));
                Assert.True(form.Visible);
                Assert.Equal(3, GlobalVariables.userDefinedCubeLength);
            }
        }

        [Fact]
        public void SettingsComeBackWhenLoadedAndWhenForm1OpensAgain()
        {
            using (var helpers = new Helpers())
            {
                Form1 form = OpenForm1(helpers);
                form.sizeTextBox.Text = "7.5";
                form.unitComboBox.SelectedItem = "cm";
                string settings = Path.Combine(helpers.Folder, "settings.json");
                // Answer types the path into the save dialog, so the settings file lands in the
                // test folder.
                Helpers.Answer(() => Helpers.Click(form.saveSettingButton), settings);

                // Closing applies 1 and m, so the 7.5, cm and coefficient of 100 checked below can
                // only come from the file.
                form.sizeTextBox.Text = "1";
                form.unitComboBox.SelectedItem = "m";
                form.Close();
                Helpers.Answer(() => Helpers.Click(form.loadSettingButton), settings);
                Assert.Equal("7.5", form.sizeTextBox.Text);
                Assert.Equal("cm", form.unitComboBox.SelectedItem);
                Assert.Equal(100, GlobalVariables.unitCoefficient);

                // A new Form1 still shows 7.5 with the cube length set back to 1, so its size does
                // not come from userDefinedCubeLength.
                GlobalVariables.userDefinedCubeLength = 1;
                using (var again = new Form1())
                {
                    Assert.Equal("7.5", again.sizeTextBox.Text);
                }
            }
        }

        [Fact]
        public void PhotoSizeSetsTheNextPreviewSize()
        {
            using (var helpers = new Helpers())
            {
                // The size set in Form3 must become the width of the preview Form2 that selecting
                // the photo marker opens.
                Helpers.Click(helpers.Viewer.RibbonControls[3]);
                helpers.Open<Form3>().sizeUpDown.Value = 300;
                helpers.Viewer.LoadIfc(helpers.Write("model.ifc", Helpers.PhotoModel(helpers.Photo("a.jpg", 50))));
                helpers.Select("Photo");
                Assert.Equal(300, helpers.Open<Form2>().Width);
            }
        }

        [Fact]
        public void ShowPictureClosesThePreviewAndShowsItAgain()
        {
            using (var helpers = new Helpers())
            {
                string photo = helpers.Photo("a.jpg", 50);
                GlobalVariables.selectedPath = Path.GetDirectoryName(photo);
                helpers.Viewer.LoadIfc(helpers.Write("model.ifc", Helpers.PhotoModel(photo)));
                helpers.Select("Photo");
                // The viewer creates check boxes with AutoCheck off, so Checked changes only when
                // the plug-in sets it; the first click turning it off shows that it starts
                // checked.
                var showPicture = (CheckBox)helpers.Viewer.RibbonControls[2];
                Helpers.Click(showPicture);
                Assert.False(showPicture.Checked);
                Assert.Empty(Application.OpenForms.OfType<Form2>());

                Helpers.Click(showPicture);
                Assert.True(showPicture.Checked);
                Assert.True(helpers.Open<Form2>().Visible);
                // The photo is shown at its own 64-pixel width, since Helpers.Photo writes 64 by
                // 48 images.
                Assert.Equal(64, ((PictureBox)helpers.Open<Form2>().Controls[0]).Image.Width);

                // Selecting the site, which has no photo link, closes the preview; two more clicks
                // open it again while the site is still selected.
                helpers.Select("Site");
                Assert.Empty(Application.OpenForms.OfType<Form2>());
                Helpers.Click(showPicture);
                Helpers.Click(showPicture);
                Assert.True(helpers.Open<Form2>().Visible);
            }
        }

        [Fact]
        public void MovedMarkersAreSavedAtTheirNewPointInTheModelsUnit()
        {
            using (var helpers = new Helpers())
            {
                string photo = helpers.Photo("a.jpg", 50);
                helpers.Viewer.LoadIfc(helpers.Write("model.ifc", Helpers.PhotoModel(photo)));
                helpers.Select("Photo");
                // Form4 offsets the selected marker; the viewer stores the offset in metres, as
                // typed.
                Helpers.Click(helpers.Viewer.RibbonControls[5]);
                Form4 form = helpers.Open<Form4>();
                form.xTextBox.Text = "0.25";
                form.yTextBox.Text = "-1";
                Helpers.Click(form.offsetButton);
                Assert.Equal(0.25, helpers.Viewer.Offsets.Values.Single().x);

                string copy = Path.Combine(helpers.Folder, "moved.ifc");
                // The copy moves point #30 from (100, 200, 300) mm by 0.25 m and -1 m, giving
                // (350, -800, 300) with z unchanged.
                Assert.Equal(new[] { "IFC file saved: " + copy }, Helpers.Answer(() => Helpers.Click(helpers.Viewer.RibbonControls[4]), copy));
                Assert.Contains("#30=IFCCARTESIANPOINT((350,-800,300));", File.ReadAllLines(copy));
                Assert.Equal(copy, GlobalVariables.lastIfcFilePath);

                // With .MILLI. replaced by $ the unit is plain metres, and LoadIfc clears the
                // earlier offset; x 0.25 and y 0 give (100.25, 200, 300).
                helpers.Viewer.LoadIfc(helpers.Write("metres.ifc", Helpers.PhotoModel(photo).Replace(".MILLI.", "$")));
                helpers.Select("Photo");
                form.yTextBox.Text = "0";
                Helpers.Click(form.offsetButton);
                copy = Path.Combine(helpers.Folder, "moved metres.ifc");
                Helpers.Answer(() => Helpers.Click(helpers.Viewer.RibbonControls[4]), copy);
                Assert.Contains("#30=IFCCARTESIANPOINT((100.25,200,300));", File.ReadAllLines(copy));
            }
        }

        [Fact]
        public void MoveMarkersAsksForANumberAndASelection()
        {
            using (var helpers = new Helpers())
            {
                helpers.Viewer.LoadIfc(helpers.Write("model.ifc", Helpers.MillimetreModel));
                Helpers.Click(helpers.Viewer.RibbonControls[5]);
                Form4 form = helpers.Open<Form4>();
                form.zTextBox.Text = "up";
                // The number is checked before the selection, and neither refusal stores an
                // offset.
                Assert.Equal(new[] { "Enter a valid number." }, Helpers.Answer(() => Helpers.Click(form.offsetButton)));
                form.zTextBox.Text = "1";
                Assert.Equal(new[] { "Select an object." }, Helpers.Answer(() => Helpers.Click(form.offsetButton)));
                Assert.Empty(helpers.Viewer.Offsets);
            }
        }

        [Fact]
        public void RepairLinkStringEscapesForAStepString()
        {
            // Backslashes and apostrophes are doubled, and č becomes \X2\010D\X0\, its UTF-16 code
            // in hex.
            Assert.Equal(@"C:\\photos\\it''s \X2\010D\X0\.jpg", Form1.RepairLinkString(@"C:\photos\it's č.jpg"));
        }

        [Fact]
        public void GetUnitsTakesTheLengthUnitThatTheAssignmentNames()
        {
            using (var helpers = new Helpers())
            {
                // #1 stays a millimetre length unit, but the assignment now names only the
                // centimetre unit #2, so cm shows that the unit comes from the assignment.
                GlobalVariables.IfcFilePath = helpers.Write("model.ifc", Helpers.MillimetreModel
                    .Replace("#2=IFCSIUNIT(*,.AREAUNIT.,$,.SQUARE_METRE.);", "#2=IFCSIUNIT(*,.LENGTHUNIT.,.CENTI.,.METRE.);")
                    .Replace("IFCUNITASSIGNMENT((#1,#2))", "IFCUNITASSIGNMENT((#2))"));
                IfcFileReader.GetUnits();
                Assert.Equal("cm", GlobalVariables.lengthUnit);

                // The reset ensures that the 100 checked below can only come from
                // GetLengthUnitCoefficient.
                GlobalVariables.unitCoefficient = 1;
                IfcWriter.GetLengthUnitCoefficient(IfcWriter.GetInterestLines(File.ReadAllText(GlobalVariables.IfcFilePath)));
                Assert.Equal(100, GlobalVariables.unitCoefficient);
            }
        }
    }
}
