/*
 * Settings are kept in two JSON files. A small pointer file under the user's ApplicationData
 * folder records where the main settings file lives; SaveSettingsPath writes it and
 * GetSettingsPath reads it back. SaveSettings writes a snapshot of GlobalVariables fields to the
 * main file, and LoadSettings reads that file into the nested Settings class and copies each
 * property back into GlobalVariables. Both of those first set the process-wide default culture to
 * en-US with "." as the decimal separator and no group separator. Errors are caught and passed to
 * Logger.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json;


namespace ifc_photo
{
    public class SettingsManager
    {
        /// <summary>
        /// Returns null when the pointer file is missing, unreadable or not valid JSON, or when it
        /// lacks the "settingsFilePath" key. Callers must therefore handle null rather than expect
        /// an exception.
        /// </summary>
        public static string GetSettingsPath()
        {
            if (File.Exists(ConfigFile))
            {
                try
                {
                    var configJson = File.ReadAllText(ConfigFile);
                    var config = JsonConvert.DeserializeObject<Dictionary<string, string>>(configJson);
                    // A missing key makes the indexer throw KeyNotFoundException, which the catch
                    // below turns into a null result. A file containing just "null" deserializes
                    // to a null dictionary and fails here the same way.
                    return config["settingsFilePath"];
                }
                catch (Exception ex)
                {
                    Logger.LogMessage("Exception: " + ex.Message);
                    if (ex.InnerException != null)
                    {
                        Logger.LogMessage("Inner Exception: " + ex.InnerException.Message);
                    }
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Computed on every access as ApplicationData\BIM
        /// Vision\plugins\ifc_photo\settings_path.json.
        /// </summary>
        private static string ConfigFile
        {
            get
            {
                return Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        @"BIM Vision\plugins\ifc_photo\", "settings_path.json");
            }
        }

        /// <summary>
        /// Records the settings file under "settingsFilePath", where GetSettingsPath finds it.
        /// </summary>
        public static void SaveSettingsPath(string settingsFilePath)
        {
            try
            {
                // Creates the plugin folder if it is absent, since WriteAllText does not create
                // directories. It does nothing if the folder already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
                var config = new Dictionary<string, string> { { "settingsFilePath", settingsFilePath } };
                // Replaces any earlier pointer, so only the most recently saved path is
                // remembered.
                File.WriteAllText(ConfigFile, JsonConvert.SerializeObject(config, Formatting.Indented));
            }
            catch (Exception ex)
            {
                Logger.LogMessage(MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
            }
        }

        public static void SaveSettings(string settingsFilePath)
        {
            CultureInfo customCulture = new CultureInfo("en-US", true);
            customCulture.NumberFormat.NumberDecimalSeparator = ".";
            customCulture.NumberFormat.NumberGroupSeparator = "";
            // These defaults are process-wide and stay in effect after the method returns. They
            // apply to threads that have not set their own culture.
            CultureInfo.DefaultThreadCurrentCulture = customCulture;
            CultureInfo.DefaultThreadCurrentUICulture = customCulture;
            try
            {
                // Keys are camelCase while Settings uses PascalCase. Json.NET matches property
                // names case-insensitively when deserializing, which lets LoadSettings read these
                // keys back. A null elevation is written as JSON null.
                var settings = new Dictionary<string, object>
                {
                { "selectedPath", GlobalVariables.selectedPath },
                { "userDefinedAltitude", GlobalVariables.userDefinedAltitude },
                { "prefix", GlobalVariables.prefix },
                { "unit", GlobalVariables.unit },
                { "lengthUnit", GlobalVariables.lengthUnit },
                { "userDefinedCubeLength", GlobalVariables.userDefinedCubeLength },
                { "userDefinedCubeHight", GlobalVariables.userDefinedCubeHight },
                { "altitudeCorrection", GlobalVariables.altitudeCorrection },
                { "unitCoefficient", GlobalVariables.unitCoefficient },
                { "relCoordX", GlobalVariables.relCoordX },
                { "relCoordY", GlobalVariables.relCoordY },
                { "relCoordZ", GlobalVariables.relCoordZ },
                { "elevation", GlobalVariables.elevation },
                { "previewMaxSize", GlobalVariables.previewMaxSize },
                { "normalizedRgbValues", GlobalVariables.normalizedRgbValues },
                { "transparency", GlobalVariables.transparency },
                { "ifcVersion", GlobalVariables.ifcVersion }
                };

                var jsonSettings = JsonConvert.SerializeObject(settings, Formatting.Indented);
                // Overwrites the target file, but does not create its folder. A missing directory
                // raises an exception that is only logged.
                File.WriteAllText(settingsFilePath, jsonSettings);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(MethodBase.GetCurrentMethod().Name + ": " + ex.Message + "|" + ex.InnerException?.Message);
            }
        }

        /// <summary>
        /// Target type for LoadSettings. A key that is absent from the file leaves its property at
        /// the default value: false, 0 or null.
        /// </summary>
        public class Settings
        {
            public string SelectedPath { get; set; }
            public bool UserDefinedAltitude { get; set; }
            public string Prefix { get; set; }
            public string Unit { get; set; }
            public string LengthUnit { get; set; }
            public double UserDefinedCubeLength { get; set; }
            public double UserDefinedCubeHight { get; set; }
            public double AltitudeCorrection { get; set; }
            public double UnitCoefficient { get; set; }
            public double RelCoordX { get; set; }
            public double RelCoordY { get; set; }
            public double RelCoordZ { get; set; }
            public double? Elevation { get; set; }
            public decimal PreviewMaxSize { get; set; }
            public double[] NormalizedRgbValues { get; set; }
            public decimal Transparency { get; set; }
            public string ifcVersion { get; set; }

            CultureInfo customCulture = new CultureInfo("en-US", true);
        }

        public static void LoadSettings(Form1 form1, string filePath)
        {
            CultureInfo customCulture = new CultureInfo("en-US", true);
            customCulture.NumberFormat.NumberDecimalSeparator = ".";
            customCulture.NumberFormat.NumberGroupSeparator = "";
            CultureInfo.DefaultThreadCurrentCulture = customCulture;
            CultureInfo.DefaultThreadCurrentUICulture = customCulture;
            if (File.Exists(filePath))
            {
                try
                {
                    var jsonSettings = File.ReadAllText(filePath);
                    // Deserialization finishes before the first assignment below. A malformed file
                    // therefore throws here and leaves every global unchanged. Empty file content
                    // yields a null settings object, and the first assignment then throws
                    // NullReferenceException, which is caught and logged.
                    var settings = JsonConvert.DeserializeObject<Settings>(jsonSettings);

                    GlobalVariables.selectedPath = settings.SelectedPath;
                    GlobalVariables.userDefinedAltitude = settings.UserDefinedAltitude;
                    GlobalVariables.lengthUnit = settings.LengthUnit;
                    GlobalVariables.userDefinedCubeLength = settings.UserDefinedCubeLength;
                    GlobalVariables.userDefinedCubeHight = settings.UserDefinedCubeHight;
                    GlobalVariables.altitudeCorrection = settings.AltitudeCorrection;
                    GlobalVariables.unitCoefficient = settings.UnitCoefficient;
                    GlobalVariables.prefix = settings.Prefix;
                    GlobalVariables.unit = settings.Unit;
                    GlobalVariables.relCoordX = settings.RelCoordX;
                    GlobalVariables.relCoordY = settings.RelCoordY;
                    GlobalVariables.relCoordZ = settings.RelCoordZ;
                    GlobalVariables.elevation = settings.Elevation;
                    // The array reference is stored directly in the global. A file without this
                    // key sets the global to null.
                    GlobalVariables.normalizedRgbValues = settings.NormalizedRgbValues;
                    GlobalVariables.transparency = settings.Transparency;
                    GlobalVariables.previewMaxSize = settings.PreviewMaxSize;
                    GlobalVariables.ifcVersion = settings.ifcVersion;
                }
                catch(Exception ex)
                {
                    // The part after "|" is empty when there is no inner exception, because the
                    // null-conditional yields null.
                    Logger.LogMessage(MethodBase.GetCurrentMethod().Name + ": " + ex.Message + "|" + ex.InnerException?.Message);
                }
            }
            else
            {
                // A missing file only logs this message and leaves all globals as they were.
                Logger.LogMessage("Settings file not found.");
            }
        }
    }
}
