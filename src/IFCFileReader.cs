/*
 * Reads IFC text files to pull out the header, the model's length unit and the site's placement
 * origin, and stores the results in GlobalVariables. The line readers stream the file lazily, so
 * each enumeration of a stored sequence reopens and rereads the file. GetUnits keeps only unit and
 * placement lines, finds the IFCUNITASSIGNMENT list and picks the SI length unit it references.
 * GetRelCoordValues indexes every DATA line by entity name and follows the site's placement
 * references down to a cartesian point. GetLinkedLine resolves those references through
 * GlobalVariables.index, so the index must be built first.
 */
using System.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using ImageMagick;
using System.Linq;
using ImageMagick.Formats;
using Newtonsoft.Json;
using ImageMagick.Drawing;


namespace ifc_photo
{
    public class IfcFileReader
    {

        /// <summary>
        /// Yields each non-blank line lazily; the file stays open until the caller finishes or
        /// disposes the enumeration.
        /// </summary>
        public static IEnumerable<string> ReadIfcFileLines(string filePath)
        {
            using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            using (StreamReader streamReader = new StreamReader(fileStream))
            {
                string line;
                while ((line = streamReader.ReadLine()) != null)
                {
                    if (!string.IsNullOrWhiteSpace(line))
                        yield return line;
                }
            }
        }

        public static string GetFileHead(string filePath)
        {

            IEnumerable<string> fileLines = IfcFileReader.ReadIfcFileLines(filePath);
            // Joining with \n rebuilds one string so the header regex can span lines; blank lines
            // are already dropped by the reader.
            string fileContent = string.Join("\n", fileLines);

            Match headMatch = headPattern.Match(fileContent);
            if (headMatch.Success)
            {
                // Group 1 is the text between HEADER; and the first ENDSEC; after it, e.g.
                // FILE_DESCRIPTION(...); and FILE_NAME(...); joined by a newline.
                return headMatch.Groups[1].Value.Trim();
            }
            else
            {
                return "";
            }
        }

        public static void GetUnits()
        {

            // The stored sequence is lazy, so the FirstOrDefault below and the parallel loop each
            // reread the file from disk.
            GlobalVariables.ifcFileSelectedDataLines = GetSelectedFileData(GlobalVariables.IfcFilePath);

            IEnumerable<DataLine> parsedLines =
                GlobalVariables.ifcFileSelectedDataLines.Select(line => DataLine.ParseDataLine(line));
            DataLine unitAssignmentLine = parsedLines.FirstOrDefault(parsedLine => parsedLine.Entity == "IFCUNITASSIGNMENT");
            // Attribute 0 of IFCUNITASSIGNMENT is the list of unit references such as #12, later
            // compared against # plus each IFCSIUNIT line number.
            string[] globalUnits = (string[])DataLine.ParseDataLineAttributes(unitAssignmentLine.Attributes)[0];
            var globalUnitsHashSet = new HashSet<string>(globalUnits);

            // Each worker parses its own line; the first matching length unit sets lengthUnit and
            // Break stops new iterations from starting, though iterations already running still
            // finish.
            Parallel.ForEach(
                GlobalVariables.ifcFileSelectedDataLines,
                (line, loopState) =>
                {
                    try
                    {
                        string unit = "";
                        DataLine parsedLine = DataLine.ParseDataLine(line);
                        if (parsedLine.Entity == "IFCSIUNIT")
                        {
                            var attributes = DataLine.ParseDataLineAttributes(parsedLine.Attributes);
                            if ((string)attributes[1] == ".LENGTHUNIT.")
                            {
                                // Only a length unit referenced by the unit assignment counts, so
                                // other IFCSIUNIT length lines in the file are ignored.
                                if (globalUnitsHashSet.Contains($"#{parsedLine.LineNumber}"))
                                {

                                    // Attributes follow IFCSIUNIT(*,.LENGTHUNIT.,prefix,name):
                                    // .MILLI. with .METRE. gives mm, .CENTI. gives cm and $ (no
                                    // prefix) gives m; any other pair leaves unit empty and
                                    // lengthUnit untouched.
                                    string prefix = (string)attributes[2];
                                    string unitName = (string)attributes[3];
                                    if (prefix == ".MILLI." && unitName == ".METRE.")
                                        unit = "mm";
                                    else if (prefix == ".CENTI." && unitName == ".METRE.")
                                        unit = "cm";
                                    else if (prefix == "$" && unitName == ".METRE.")
                                        unit = "m";

                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(unit))
                        {
                            GlobalVariables.lengthUnit = unit;
                            loopState.Break();
                        }
                    }

                    catch (Exception ex)
                    {
                        // A line that fails to parse or cast is logged and skipped without
                        // stopping the loop.
                        Logger.LogMessage($"Error processing line", ex.Message);
                    }

                }
            );
        }


        /// <summary>
        /// Unlike ReadIfcFileLines, blank lines are kept; FileShare.Read lets other readers open
        /// the file meanwhile.
        /// </summary>
        public static IEnumerable<string> GetFileDataLines(string filePath)
        {
            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var bufferedStream = new BufferedStream(fileStream))
            using (var reader = new StreamReader(bufferedStream))
            {
                bool insideDataSection = false;
                string line;

                while ((line = reader.ReadLine()) != null)
                {
                    // The DATA; marker itself is skipped, and only an ENDSEC; line after it ends
                    // the section, so the header's ENDSEC; has no effect.
                    if (!insideDataSection && line.StartsWith("DATA;"))
                    {
                        insideDataSection = true;
                        continue;
                    }

                    if (insideDataSection && line.StartsWith("ENDSEC;"))
                    {
                        break;
                    }

                    if (insideDataSection)
                    {
                        yield return line;
                    }
                }
            }
        }

        public static IEnumerable<string> GetSelectedFileData(string filePath)
        {
            IEnumerable<string> fileLines = IfcFileReader.ReadIfcFileLines(filePath);
            foreach (var line in fileLines)
            {
                // These are plain substring tests, so IFCBUILDING also matches names such as
                // IFCBUILDINGSTOREY, and a line is kept if any of these names appears anywhere in
                // it.
                if (line.Contains("IFCSIUNIT") || line.Contains("IFCUNITASSIGNMENT") || line.Contains("IFCBUILDING") || line.Contains("IFCSITE") || line.Contains("IFCLOCALPLACEMENT") || line.Contains("IFCAXIS2PLACEMENT3D"))
                {
                    yield return line;
                }
            }
        }

        public static string FindLine(IEnumerable<string> fileLines, int lineNumber)
        {
            foreach (var line in fileLines)
            {
                // Removing the space before = lets #12 =IFC... match, and the = in the prefix
                // keeps #12 from matching #120. The normalized line is returned, or an empty
                // string when nothing matches.
                string fixedLine = line.Replace(" =", "=");
                if (fixedLine.StartsWith($"#{lineNumber}="))
                {
                    return fixedLine;
                }
            }

            return "";
        }

        public static void GetRelCoordValues(string ifcFilePath)
        {
            GlobalVariables.ifcFileDataLines = GetFileDataLines(ifcFilePath);

            // Groups parsed lines by entity name; with AsParallel and no AsOrdered the lists need
            // not keep file order.
            GlobalVariables.index = GlobalVariables.ifcFileDataLines
            .AsParallel().Select(line => DataLine.ParseDataLine(line))
            .GroupBy(parsedLine => parsedLine.Entity)
            .ToDictionary(group => group.Key, group => group.ToList());

            // With no IFCSITE line this lookup throws KeyNotFoundException.
            DataLine site = GlobalVariables.index["IFCSITE"][0];

            // Follows IFC attribute order: IfcSite attribute 5 is ObjectPlacement,
            // IfcLocalPlacement attribute 1 is RelativePlacement, IfcAxis2Placement3D attribute 0
            // is Location.
            string objectPlacement = (string)DataLine.ParseDataLineAttributes(site.Attributes)[5];

            DataLine localPlacement = GetLinkedLine(objectPlacement);

            string relativePlacementLink = (string)DataLine.ParseDataLineAttributes(localPlacement.Attributes)[1];
            DataLine axis2Placement3D = GetLinkedLine(relativePlacementLink);

            string cartesianPointLink = (string)DataLine.ParseDataLineAttributes(axis2Placement3D.Attributes)[0];
            DataLine cartesianPoint = GetLinkedLine(cartesianPointLink);

            // The point's first attribute is its coordinate list; X, Y and Z are parsed with the
            // invariant culture so 12.5 reads the same under any locale, and they stay in model
            // length units.
            string[] cartesianPointValues = (string[])DataLine.ParseDataLineAttributes(cartesianPoint.Attributes)[0];

            GlobalVariables.relCoordX = double.Parse(cartesianPointValues[0], CultureInfo.InvariantCulture);
            GlobalVariables.relCoordY = double.Parse(cartesianPointValues[1], CultureInfo.InvariantCulture);
            GlobalVariables.relCoordZ = double.Parse(cartesianPointValues[2], CultureInfo.InvariantCulture);
        }

        private static DataLine GetLinkedLine(string link)
        {
            DataLine matchingLine = null;

            // A link like #42 becomes 42; a non-numeric link or a number absent from every index
            // list returns null.
            if (int.TryParse(link.TrimStart('#'), out int lineNumber))
            {
                // Search all categories for the matching line
                foreach (var category in GlobalVariables.index.Values)
                {
                    var currentCategoryMatch = category.FirstOrDefault(line => line.LineNumber == lineNumber);
                    if (currentCategoryMatch != null)
                    {
                        matchingLine = currentCategoryMatch;

                        // Exit loop once a match is found 
                        break;
                    }
                }
            }

            // Return the found line or null if no match was found
            return matchingLine;
        }


        /// <summary>
        /// (?s) lets . cross newlines, and the lazy .*? stops at the first ENDSEC; after HEADER;.
        /// </summary>
        private static readonly Regex headPattern = new Regex(@"(?s)HEADER;(.*?)ENDSEC;", RegexOptions.Compiled);
        private static readonly Regex dataPattern = new Regex(@"(?s)DATA;(.*?)ENDSEC;", RegexOptions.Compiled);
    }

}
