/*
 * Keeps shared state in static properties that any code in the assembly can read or replace, so a
 * value set in one place, such as the preview size ImageLoader reads, is seen everywhere. Nothing
 * here assigns a value: strings, collections and arrays start as null, numbers at zero and flags
 * at false.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using BIMVision;

namespace ifc_photo
{
    internal class GlobalVariables
    {
        public static string IfcFilePath { get; set; }
        public static IEnumerable<string> ifcFileSelectedDataLines { get; set; }

        public static IEnumerable<string> ifcFileDataLines { get; set; }

        public static string lengthUnit { get; set; }
        public static string selectedPath { get; set; }

        public static string prefix { get; set; }
        public static string unit { get; set; }

        public static double userDefinedCubeLength { get; set; }

        public static double userDefinedCubeHight { get; set; }

        public static double unitCoefficient { get; set; }

        public static double relCoordX { get; set; }

        public static double relCoordY { get; set; }

        public static double relCoordZ { get; set; }

        public static Dictionary<string, List<DataLine>> index { get; set; }

        /// <summary>
        /// Nullable, so null can mean no elevation is known, kept apart from a real zero.
        /// </summary>
        public static double? elevation { get; set; }

        public static bool userDefinedAltitude { get; set; }

        public static double[] normalizedRgbValues { get; set; }

        /// <summary>
        /// Decimal here, but ImageLoader casts it to int, dropping any fraction, before using it as
        /// a pixel limit.
        /// </summary>
        public static decimal previewMaxSize { get; set; }

        public static string imagePath { get; set; }

        public static string imageName { get; set; }

        public static Form2 form2 { get; set; }

        public static string lastIfcFilePath { get; set; }

        /// <summary>
        /// Separate from IfcFilePath because C# names are case-sensitive, so setting one leaves the
        /// other unchanged.
        /// </summary>
        public static string ifcFilePath { get; set; }

        public static string pluginPath { get; set; }

        public static string relativePath { get; set; }

        public static decimal transparency { get; set; }

        public static double altitudeCorrection { get; set; }


        public static string ifcVersion { get; set; }
        public static PluginStatus pluginStatus { get; set; }
    }
}
