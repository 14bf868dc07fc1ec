/*
 * Builds the settings window whose controls mirror the shared GlobalVariables fields, and whose
 * buttons start the IFC export. The constructor lays out rows from top to bottom through AddRow
 * and AddButton. If SettingsManager.GetSettingsPath gives a remembered settings file, the
 * constructor loads it, and then fills the controls with ShowValues. ApplyValues copies the
 * controls back into GlobalVariables before settings are saved, before the IFC file is written and
 * when the user closes the window. If any number field fails to parse, ApplyValues writes nothing
 * and the calling action stops. The folder, units and relative-coordinate buttons write their
 * results into GlobalVariables directly and update only their own controls.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using InteractiveIfcPhotoProject;

namespace ifc_photo
{
    /// <summary>
    /// The marker settings. The controls show the GlobalVariables values when the form opens;
    /// ApplyValues writes them back before anything is saved and when the form is closed.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// The three arrays are parallel. SetLengthUnit finds a unit's index in lengthUnits and
        /// takes the prefix and coefficient at that same index, so the order of all three must stay
        /// matched. The coefficient turns metres into file units: "cm" gives .CENTI. and 100, so a
        /// 0.5 m marker becomes 50. In STEP, "$" marks an omitted prefix, which leaves plain
        /// metres.
        /// </summary>
        private static readonly string[] lengthUnits = { "m", "cm", "mm" };
        private static readonly string[] prefixes = { "$", ".CENTI.", ".MILLI." };
        private static readonly double[] unitCoefficients = { 1, 100, 1000 };

        /// <summary>
        /// Only ShowValues and DirectoryButtonClick set this text; ApplyValues never reads it,
        /// because DirectoryButtonClick already writes GlobalVariables.selectedPath.
        /// </summary>
        internal readonly TextBox pathTextBox = new TextBox { ReadOnly = true, Width = 260 };
        internal readonly TextBox sizeTextBox = new TextBox();
        internal readonly TextBox hightTextBox = new TextBox();
        /// <summary>
        /// The value is a colour index; ApplyValues turns it into normalized RGB through
        /// ColorMapper.MapColors.
        /// </summary>
        internal readonly NumericUpDown colorUpDown = new NumericUpDown { Minimum = 0, Maximum = 255 };
        internal readonly TextBox transparencyTextBox = new TextBox();
        internal readonly TextBox elevationTextBox = new TextBox();
        /// <summary>
        /// Checked means the photo's EXIF altitude is used. The setting is stored inverted, as
        /// GlobalVariables.userDefinedAltitude.
        /// </summary>
        internal readonly CheckBox exifElevationCheckBox = new CheckBox { AutoSize = true };
        internal readonly TextBox altitudeCorrectionTextBox = new TextBox();
        internal readonly ComboBox unitComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };
        internal readonly TextBox relCoordXTextBox = new TextBox { Width = 85 };
        internal readonly TextBox relCoordYTextBox = new TextBox { Width = 85 };
        internal readonly TextBox relCoordZTextBox = new TextBox { Width = 85 };
        internal readonly ComboBox ifcVersionComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80 };
        internal readonly Button directoryButton = new Button();
        internal readonly Button unitsButton = new Button();
        internal readonly Button relCoordButton = new Button();
        internal readonly Button saveSettingButton = new Button();
        internal readonly Button loadSettingButton = new Button();
        internal readonly Button saveToIfcButton = new Button();

        private readonly ToolTip toolTip = new ToolTip();
        /// <summary>
        /// The y position of the next row. AddRow adds 28 pixels for each row, so the order of the
        /// AddRow and AddButton calls below is the order on screen.
        /// </summary>
        private int top = 10;

        public Form1()
        {
            Text = "IFC Photo";
            AutoScroll = true;
            ClientSize = new Size(460, 560);
            // ShowValues selects items by an equal string. A DropDownList can show only these
            // items, so GlobalVariables.lengthUnit and ifcVersion appear only when they equal one
            // of them.
            unitComboBox.Items.AddRange(lengthUnits);
            ifcVersionComboBox.Items.AddRange(new object[] { "IFC2X3", "IFC4", "IFC4X3" });

            AddButton(directoryButton, Localizer.directoryButtonText, Localizer.directoryButtonHint, DirectoryButtonClick);
            AddRow(null, pathTextBox);
            AddRow(Localizer.representativeBodyLabel);
            AddRow(Localizer.sizeLabelText + " [m]", sizeTextBox);
            AddRow(Localizer.hightLabelText + " [m]", hightTextBox);
            AddRow(Localizer.colorLabelText, colorUpDown);
            AddRow(Localizer.transparencyLabelText, transparencyTextBox);
            AddRow(Localizer.objectHightLabelText + " [m]", elevationTextBox);
            exifElevationCheckBox.Text = Localizer.exifElevationCheckBoxText;
            AddRow(null, exifElevationCheckBox);
            AddRow(Localizer.altitudeCorrectionLabelText + " [m]", altitudeCorrectionTextBox);
            AddRow(Localizer.unitLabel, unitComboBox);
            AddButton(unitsButton, Localizer.unitsButtonText, Localizer.unitsButtonHint, UnitsButtonClick);
            AddRow(Localizer.relCoordLabel, relCoordXTextBox, relCoordYTextBox, relCoordZTextBox);
            AddButton(relCoordButton, Localizer.relCoordButtonText, Localizer.relCoordButtonHint, RelCoordButtonClick);
            // A fixed label, because IfcModification always converts photo positions with
            // ToKrovakEastNorth into this system.
            AddRow(Localizer.coordinateSystemLabel, new Label { Text = "S-JTSK / Krovak East North (EPSG:5514)", AutoSize = true });
            AddRow(Localizer.ifcVersionLabelText, ifcVersionComboBox);
            AddButton(saveSettingButton, Localizer.saveSettingButtonText, null, SaveSettingButtonClick);
            AddButton(loadSettingButton, Localizer.loadSettingButtonText, null, LoadSettingButtonClick);
            AddButton(saveToIfcButton, Localizer.saveToIfcButtonText, Localizer.saveToIfcButtonHint, SaveToIfcButtonClick);

            FormClosing += Form1_FormClosing;

            // Loading has to come before ShowValues so the controls show the loaded values. A null
            // path means there is no remembered file, and the current GlobalVariables values are
            // shown instead.
            string settingsPath = SettingsManager.GetSettingsPath();
            if (settingsPath != null)
            {
                SettingsManager.LoadSettings(this, settingsPath);
            }
            ShowValues();
        }

        /// <summary>
        /// Writes a link as an IFC STEP string needs it: backslashes and apostrophes doubled, and
        /// each character past 126 as \X2\ with four hex digits and \X0\.
        /// </summary>
        public static string RepairLinkString(string link)
        {
            // Each character is handled on its own. A backslash or apostrophe is doubled, so
            // C:\a'b becomes C:\\a''b. Any char above 126, for example U+010D, becomes
            // \X2\010D\X0\. A character outside the BMP arrives as two UTF-16 chars and so gives
            // two \X2\ groups. All other characters pass through unchanged.
            var repaired = new StringBuilder();
            foreach (char c in link)
            {
                if (c == '\\' || c == '\'')
                {
                    repaired.Append(c).Append(c);
                }
                else if (c > 126)
                {
                    repaired.Append("\\X2\\").Append(((int)c).ToString("X4")).Append("\\X0\\");
                }
                else
                {
                    repaired.Append(c);
                }
            }
            return repaired.ToString();
        }

        /// <summary>
        /// Sets the length unit with the IFC prefix, unit and coefficient that belong to it.
        /// </summary>
        private static void SetLengthUnit(string lengthUnit)
        {
            // lengthUnit must be one of lengthUnits: for any other string Array.IndexOf returns -1
            // and the array lookups throw. The unit is always .METRE.; only the prefix and
            // coefficient change with the choice.
            int index = Array.IndexOf(lengthUnits, lengthUnit);
            GlobalVariables.lengthUnit = lengthUnit;
            GlobalVariables.prefix = prefixes[index];
            GlobalVariables.unit = ".METRE.";
            GlobalVariables.unitCoefficient = unitCoefficients[index];
        }

        /// <summary>
        /// Invariant culture with NumberStyles.Float: "1.5" and "1e3" parse, but "1,5", an empty
        /// field and white space alone do not. Form4 uses this method too, so both forms read
        /// numbers by the same rules.
        /// </summary>
        internal static bool TryReadNumber(TextBox textBox, out double value)
        {
            return double.TryParse(textBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// A null value shows as an empty field. TryReadNumber rejects an empty field, so
        /// ApplyValues won't pass until the user types a number there.
        /// </summary>
        private static string ShowNumber(double? value)
        {
            return value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : "";
        }

        private void ShowValues()
        {
            pathTextBox.Text = GlobalVariables.selectedPath;
            sizeTextBox.Text = ShowNumber(GlobalVariables.userDefinedCubeLength);
            hightTextBox.Text = ShowNumber(GlobalVariables.userDefinedCubeHight);
            // Without stored RGB values, and when GetColorIndexByValue gives null, the control
            // shows index 0.
            int? colorIndex = GlobalVariables.normalizedRgbValues == null ? null : ColorMapper.GetColorIndexByValue(GlobalVariables.normalizedRgbValues);
            colorUpDown.Value = colorIndex ?? 0;
            transparencyTextBox.Text = GlobalVariables.transparency.ToString(CultureInfo.InvariantCulture);
            elevationTextBox.Text = ShowNumber(GlobalVariables.elevation);
            exifElevationCheckBox.Checked = !GlobalVariables.userDefinedAltitude;
            altitudeCorrectionTextBox.Text = ShowNumber(GlobalVariables.altitudeCorrection);
            unitComboBox.SelectedItem = GlobalVariables.lengthUnit;
            relCoordXTextBox.Text = ShowNumber(GlobalVariables.relCoordX);
            relCoordYTextBox.Text = ShowNumber(GlobalVariables.relCoordY);
            relCoordZTextBox.Text = ShowNumber(GlobalVariables.relCoordZ);
            ifcVersionComboBox.SelectedItem = GlobalVariables.ifcVersion;
        }

        /// <summary>
        /// Writes the controls into GlobalVariables. A number field that doesn't parse shows
        /// nonValidNumberFormat, and then nothing is written.
        /// </summary>
        private bool ApplyValues()
        {
            // The parses run left to right and stop at the first failure. Because every field is
            // checked before the first assignment, a single bad field leaves all of
            // GlobalVariables unchanged. Transparency is read as a decimal, to match the type of
            // GlobalVariables.transparency.
            if (!TryReadNumber(sizeTextBox, out double size) || !TryReadNumber(hightTextBox, out double hight)
                || !decimal.TryParse(transparencyTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal transparency)
                || !TryReadNumber(elevationTextBox, out double elevation) || !TryReadNumber(altitudeCorrectionTextBox, out double altitudeCorrection)
                || !TryReadNumber(relCoordXTextBox, out double relCoordX) || !TryReadNumber(relCoordYTextBox, out double relCoordY)
                || !TryReadNumber(relCoordZTextBox, out double relCoordZ))
            {
                MessageBox.Show(Localizer.nonValidNumberFormat);
                return false;
            }
            GlobalVariables.userDefinedCubeLength = size;
            GlobalVariables.userDefinedCubeHight = hight;
            // The colour is always rebuilt from the index, so RGB values loaded from a file that
            // don't match an index are replaced by that index's colour.
            GlobalVariables.normalizedRgbValues = ColorMapper.MapColors((int)colorUpDown.Value);
            GlobalVariables.transparency = transparency;
            GlobalVariables.elevation = elevation;
            GlobalVariables.userDefinedAltitude = !exifElevationCheckBox.Checked;
            GlobalVariables.altitudeCorrection = altitudeCorrection;
            // With no unit selected, the previous unit, prefix and coefficient stay as they are.
            if (unitComboBox.SelectedItem != null)
            {
                SetLengthUnit((string)unitComboBox.SelectedItem);
            }
            GlobalVariables.relCoordX = relCoordX;
            GlobalVariables.relCoordY = relCoordY;
            GlobalVariables.relCoordZ = relCoordZ;
            // With no version selected, the stored version is kept.
            GlobalVariables.ifcVersion = (string)ifcVersionComboBox.SelectedItem ?? GlobalVariables.ifcVersion;
            return true;
        }

        private void AddRow(string labelText, params Control[] controls)
        {
            if (labelText != null)
            {
                // Labels sit at x 10 and 3 pixels lower than their row, which roughly lines up
                // their text with the text boxes.
                Controls.Add(new Label { Text = labelText, AutoSize = true, Location = new Point(10, top + 3) });
            }
            // Controls start at x 180 and each one follows the previous one's width plus 5 pixels.
            // For example, the three coordinate boxes, each 85 wide, land at 180, 270 and 360.
            int left = 180;
            foreach (Control control in controls)
            {
                control.Location = new Point(left, top);
                Controls.Add(control);
                left += control.Width + 5;
            }
            top += 28;
        }

        private void AddButton(Button button, string text, string hint, EventHandler onClick)
        {
            button.Text = text;
            // The width is set before AddRow, which uses it to place anything that follows on the
            // same row.
            button.Width = 260;
            toolTip.SetToolTip(button, hint);
            button.Click += onClick;
            AddRow(null, button);
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The plug-in keeps this form and shows it again, so closing only hides it.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Cancel is set before ApplyValues, so a parse error keeps the window open with
                // its message shown. Closes for any other reason than the user's go ahead normally
                // and don't apply the values.
                e.Cancel = true;
                if (ApplyValues())
                {
                    Hide();
                }
            }
        }

        private void DirectoryButtonClick(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                // The dialog opens at the current folder, or with no preset one when none is
                // chosen yet. Cancelling changes nothing.
                dialog.SelectedPath = GlobalVariables.selectedPath ?? "";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    GlobalVariables.selectedPath = dialog.SelectedPath;
                    pathTextBox.Text = dialog.SelectedPath;
                }
            }
        }

        private void UnitsButtonClick(object sender, EventArgs e)
        {
            string lengthUnit = GlobalVariables.lengthUnit;
            // Clearing lengthUnit lets the code below tell whether GetUnits found a unit, whether
            // it returned normally or threw.
            GlobalVariables.lengthUnit = null;
            try
            {
                IfcFileReader.GetUnits();
            }
            catch (Exception ex)
            {
                Logger.LogMessage(ex.ToString());
            }
            // Without a unit found, the previous unit is restored and the user is asked to set one
            // by hand.
            if (GlobalVariables.lengthUnit == null)
            {
                GlobalVariables.lengthUnit = lengthUnit;
                MessageBox.Show(Localizer.setLengthUnitAlert);
                return;
            }
            // The unit found must be "m", "cm" or "mm" for SetLengthUnit's lookup to succeed. The
            // combo box is then updated to match.
            SetLengthUnit(GlobalVariables.lengthUnit);
            unitComboBox.SelectedItem = GlobalVariables.lengthUnit;
        }

        private void RelCoordButtonClick(object sender, EventArgs e)
        {
            try
            {
                // The fields are refreshed only when GetRelCoordValues returns. On an exception
                // they keep their old text, and the error is only logged.
                IfcFileReader.GetRelCoordValues(GlobalVariables.IfcFilePath);
                relCoordXTextBox.Text = ShowNumber(GlobalVariables.relCoordX);
                relCoordYTextBox.Text = ShowNumber(GlobalVariables.relCoordY);
                relCoordZTextBox.Text = ShowNumber(GlobalVariables.relCoordZ);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(ex.ToString());
            }
        }

        private void SaveSettingButtonClick(object sender, EventArgs e)
        {
            // Applying first means the saved file holds the values on screen, and a parse error
            // stops the save before any dialog opens.
            if (!ApplyValues())
            {
                return;
            }
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = "JSON files (*.json)|*.json", DefaultExt = "json", AddExtension = true })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    SettingsManager.SaveSettings(dialog.FileName);
                    // The file name is also recorded as the settings path, which the constructor
                    // reads through GetSettingsPath.
                    SettingsManager.SaveSettingsPath(dialog.FileName);
                }
            }
        }

        private void LoadSettingButtonClick(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "JSON files (*.json)|*.json" })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    SettingsManager.LoadSettings(this, dialog.FileName);
                    // Loading writes GlobalVariables, so the controls are refreshed from there.
                    // Nothing is applied here, so the loaded values stand until the next
                    // ApplyValues.
                    ShowValues();
                }
            }
        }

        private void SaveToIfcButtonClick(object sender, EventArgs e)
        {
            // The checks run in a fixed order: the controls are applied, then a photo folder and a
            // length unit must be set, and only then is the file dialog shown. Each failing check
            // shows its own message and stops.
            if (!ApplyValues())
            {
                return;
            }
            if (string.IsNullOrEmpty(GlobalVariables.selectedPath))
            {
                MessageBox.Show(Localizer.selectPhotoDirectoryAlert);
                return;
            }
            if (string.IsNullOrEmpty(GlobalVariables.lengthUnit))
            {
                MessageBox.Show(Localizer.setLengthUnitAlert);
                return;
            }
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = "IFC files (*.ifc)|*.ifc", DefaultExt = "ifc", AddExtension = true, Title = Localizer.saveToIfcButtonText })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                try
                {
                    IfcModification.WritePhotoMarkers(dialog.FileName);
                    // The path is recorded only after WritePhotoMarkers returns without an
                    // exception.
                    GlobalVariables.lastIfcFilePath = dialog.FileName;
                    MessageBox.Show(Localizer.ifcFileSavedMessage + ": " + dialog.FileName);
                }
                catch (Exception ex)
                {
                    // A failed write is only logged. No message is shown, and lastIfcFilePath
                    // keeps its previous value.
                    Logger.LogMessage(ex.ToString());
                }
            }
        }
    }
}
