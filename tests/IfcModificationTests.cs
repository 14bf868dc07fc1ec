/*
 * Checks the WGS84-to-Krovak conversion against three known points, then runs Form1's save-to-IFC
 * from start to finish. Photos are made in a temporary folder, the first ribbon control opens
 * Form1, and the form's fields are filled in before the save. The written file is then read back
 * twice: once with IfcFileReader and IfcWriter, and once by loading it through the second ribbon
 * control. Both save tests set the static GlobalVariables they rely on before clicking.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InteractiveIfcPhotoProject;
using Xunit;

namespace ifc_photo.Tests
{
    /// <summary>
    /// Form1's save-to-IFC: the conversion of GPS positions and the marker file, read back by the
    /// plug-in's own readers and by the viewer.
    /// </summary>
    public class IfcModificationTests
    {
        [Fact]
        public void Wgs84GoesToKrovakEastNorth()
        {
            // Each row holds latitude, longitude, expected easting and expected northing. For
            // example, 50.0870, 14.4208 must give about -742848.9, -1043059.7, and each axis is
            // allowed one unit either side.
            var checks = new[]
            {
                new[] { 50.0870, 14.4208, -742848.9, -1043059.7 },
                new[] { 49.19522, 16.60796, -598163.3, -1160740.5 },
                new[] { 48.1486, 17.1077, -573685.4, -1280323.0 },
            };
            foreach (double[] check in checks)
            {
                double[] position = IfcModification.ToKrovakEastNorth(check[0], check[1]);
                Assert.InRange(position[0], check[2] - 1, check[2] + 1);
                Assert.InRange(position[1], check[3] - 1, check[3] + 1);
            }
        }

        [Fact]
        public void SaveToIfcWritesAMarkerForEachGeotaggedPhoto()
        {
            using (var helpers = new Helpers())
            {
                // Only a.jpg is given the extra value 90. c.jpg is made with null, and the later
                // counts of two markers show it gets no marker.
                string arrowPhoto = helpers.Photo("a.jpg", 50.0870, 14.4208, 90);
                string boxPhoto = helpers.Photo("b.jpg", 49.19522, 16.60796);
                helpers.Photo("c.jpg", null);
                GlobalVariables.selectedPath = Path.GetDirectoryName(arrowPhoto);
                Helpers.Click(helpers.Viewer.RibbonControls[0]);
                Form1 form = helpers.Open<Form1>();
                form.unitComboBox.SelectedItem = "mm";
                form.exifElevationCheckBox.Checked = true;
                form.altitudeCorrectionTextBox.Text = "-0.5";
                form.relCoordXTextBox.Text = "1500";
                form.relCoordYTextBox.Text = "-250.5";
                form.relCoordZTextBox.Text = "10";
                string file = Path.Combine(helpers.Folder, "photos.ifc");
                // The click must raise exactly one message, naming the path passed as Answer's
                // second argument. That same path must then be kept as lastIfcFilePath.
                Assert.Equal(new[] { "IFC file saved: " + file }, Helpers.Answer(() => Helpers.Click(form.saveToIfcButton), file));
                Assert.Equal(file, GlobalVariables.lastIfcFilePath);

                // Reading the saved file's relative coordinates while IfcFilePath names another
                // model must give 0, 0, 0, even though the form held 1500, -250.5 and 10. Those
                // offsets are instead expected inside the marker points checked below.
                GlobalVariables.IfcFilePath = helpers.Write("other.ifc", Helpers.MillimetreModel);
                IfcFileReader.GetRelCoordValues(file);
                GlobalVariables.IfcFilePath = file;
                IfcFileReader.GetUnits();
                Assert.Equal("mm", GlobalVariables.lengthUnit);
                Assert.Equal(new double[] { 0, 0, 0 }, new[] { GlobalVariables.relCoordX, GlobalVariables.relCoordY, GlobalVariables.relCoordZ });
                var interestLines = IfcWriter.GetInterestLines(File.ReadAllText(file));
                // Two photo-link lines are written, one per geotagged photo. Only one arbitrary
                // closed profile exists, so the two markers are not built the same way.
                Assert.Equal(2, IfcWriter.GetPhotoLinkLines(interestLines).Count);
                Assert.Single(File.ReadAllLines(file), line => line.Contains("IFCARBITRARYCLOSEDPROFILEDEF"));

                Helpers.Click(helpers.Viewer.RibbonControls[1]);
                var markers = helpers.Viewer.Models[0].Objects.Where(obj => obj.Name == "Photo").ToList();
                Assert.Equal(2, markers.Count);
                foreach (var marker in markers)
                {
                    List<KeyValuePair<string, string>> properties = marker.Model.PropertiesOf(marker);
                    Assert.Equal(new[] { "Photo link", "Photo name", "Time", "X coordinate", "Y coordinate", "Z coordinate" }, properties.Select(property => property.Key));
                    Assert.Contains(properties[0].Value, new[] { arrowPhoto, boxPhoto });
                    // The X property must fall within one unit of the easting from the first test
                    // for that photo's position, e.g. -742848.9 for a.jpg.
                    Assert.InRange(double.Parse(properties[3].Value, System.Globalization.CultureInfo.InvariantCulture), properties[0].Value == boxPhoto ? -598164.3 : -742849.9, properties[0].Value == boxPhoto ? -598162.3 : -742847.9);
                    // Both markers must report the same time and a Z of 250.0.
                    Assert.Equal("14:05:30", properties[2].Value);
                    Assert.Equal("250.0", properties[5].Value);

                    double[] position = properties.Skip(3).Select(property => double.Parse(property.Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                    // Rebuilds the expected point in millimetres: each property value times 1000,
                    // then X minus 1500, Y plus 250.5 and Z minus 10. For X = -742848.9 this gives
                    // -742850400.0.
                    string point = string.Format(System.Globalization.CultureInfo.InvariantCulture, "IFCCARTESIANPOINT(({0:0.0###########},{1:0.0###########},{2:0.0}))",
                        position[0] * 1000 - 1500, position[1] * 1000 + 250.5, position[2] * 1000 - 10);
                    // The marker's own point line, found through its GlobalId, must end with that
                    // text and a semicolon.
                    Assert.EndsWith(point + ";", IfcWriter.GetProxyCartesianPointLine(interestLines, marker.GlobalId));
                }
            }
        }

        [Fact]
        public void SaveToIfcAsksForTheFolderTheUnitAndValidNumbers()
        {
            using (var helpers = new Helpers())
            {
                GlobalVariables.selectedPath = null;
                Helpers.Click(helpers.Viewer.RibbonControls[0]);
                Form1 form = helpers.Open<Form1>();
                // With no folder chosen, the folder prompt must come first, before any unit or
                // number check.
                Assert.Equal(new[] { "Select the photo folder." }, Helpers.Answer(() => Helpers.Click(form.saveToIfcButton)));

                GlobalVariables.selectedPath = helpers.Folder;
                GlobalVariables.lengthUnit = null;
                // Clearing both the stored unit and the combo selection leads to the unit prompt.
                form.unitComboBox.SelectedIndex = -1;
                Assert.Equal(new[] { "Set the length unit." }, Helpers.Answer(() => Helpers.Click(form.saveToIfcButton)));

                form.unitComboBox.SelectedItem = "m";
                // An empty Z text counts as an invalid number. None of the three refusals may
                // leave an .ifc file behind.
                form.relCoordZTextBox.Text = "";
                Assert.Equal(new[] { "Enter a valid number." }, Helpers.Answer(() => Helpers.Click(form.saveToIfcButton)));
                Assert.Empty(Directory.GetFiles(helpers.Folder, "*.ifc"));
            }
        }
    }
}
