using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ifc_photo
{
    /// <summary>
    /// Line-oriented helpers over IFC text held in memory. The regexes expect entity lines with no
    /// spaces around "=".
    /// </summary>
    public class IfcWriter
    {
        /// <summary>
        /// This function gets the lines of interest from the ifc data string and returns them in a dictionary where the key is the entity name and the 
        /// value is a list of lines of that entity.
        /// </summary>
        /// <param name="ifcData">The string of all the ifc data</param>
        /// <returns>The dictionary of lines of interest</returns>
        public static Dictionary<string, List<string>> GetInterestLines(string ifcData)
        {
            // Splits on CRLF or LF line ends, and empty lines are kept.
            string[] lines = ifcData.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            // initialize the dictionary that holds the lines of interest -lines
            Dictionary<string, List<string>> interestLines = new Dictionary<string, List<string>>()
            {
                { "ifcsite", new List<string>() },
                { "ifcbuildingelementproxy", new List<string>() },
                { "ifclocalplacement", new List<string>() },
                { "ifcaxis2placement3d", new List<string>() },
                { "ifccartesianpoint", new List<string>() },
                { "ifcsiunit", new List<string>() },
                { "ifcpropertysinglevalue", new List<string>() },
            };

            // loop thru all the lines of the file and add the lines of interest to the interestLines dictionary
            foreach (string line in lines)
            {
                // IFCSITE is tested on its own, so a site line still goes through the chain below.
                // In the chain only the first matching keyword files a line. Lists keep trimmed
                // lines in file order.
                if (line.Contains("IFCSITE"))
                {
                    interestLines["ifcsite"].Add(line.Trim());
                }
                if (line.Contains("IFCBUILDINGELEMENTPROXY"))
                {
                    interestLines["ifcbuildingelementproxy"].Add(line.Trim());
                }
                else if (line.Contains("IFCLOCALPLACEMENT"))
                {
                    interestLines["ifclocalplacement"].Add(line.Trim());
                }
                else if (line.Contains("IFCAXIS2PLACEMENT3D"))
                {
                    interestLines["ifcaxis2placement3d"].Add(line.Trim());
                }
                else if (line.Contains("IFCCARTESIANPOINT"))
                {
                    interestLines["ifccartesianpoint"].Add(line.Trim());
                }
                else if (line.Contains("IFCSIUNIT"))
                {
                    interestLines["ifcsiunit"].Add(line.Trim());
                }
                else if (line.Contains("IFCPROPERTYSINGLEVALUE"))
                {
                    interestLines["ifcpropertysinglevalue"].Add(line.Trim());
                }
            }

            return interestLines;
        }

        /// <summary>
        /// Returns the IFCCARTESIANPOINT line of the first IFCSITE's placement, or "" if a link in
        /// the chain is missing. Throws when there is no site line.
        /// </summary>
        private static string GetIfcSiteCartesianPointLine(Dictionary<string, List<string>> interestLines)
        {
            string cartesianPoint = "";
            string cartesianPointLine = "";

            // regex for the IFCSITE -lines
            Regex siteRegex = new Regex(@"#\d+=IFCSITE\('(?<guid>[\w$]+)',[^,]+,[^,]+,[^,]*,[^,]*,#(?<localPlacement>\d+),[^,]+,[^,]*,.*\);", RegexOptions.IgnoreCase);

            // regex for the ifclocalplacement -line that links to the ifcaxis2placement3d -line
            Regex localPlacementRegex = new Regex(@"#(?<lineNumber>\d+)=IFCLOCALPLACEMENT\([^,]+,#(?<axis2Placement>\d+)\);", RegexOptions.IgnoreCase);

            // regex for the ifcaxis2placement3d -line
            Regex axis2Placement3DRegex = new Regex(@"#(?<lineNumber>\d+)=IFCAXIS2PLACEMENT3D\(#(?<cartesianPoint>\d+),[^,]+,[^,]+\);", RegexOptions.IgnoreCase);

            // get the site line from the ifc data
            Match siteMatch = siteRegex.Match(interestLines["ifcsite"][0]);
            if (siteMatch.Success)
            {
                string localPlacement = siteMatch.Groups["localPlacement"].Value;

                // get the axis2placement line from the ifc data
                string axis2Placement = "";
                foreach (string interestLine in interestLines["ifclocalplacement"])
                {
                    // Lines are trimmed, so StartsWith("#n=") hits only the defining line. If
                    // several match, the last one wins.
                    if (interestLine.StartsWith("#" + localPlacement + "="))
                    {
                        axis2Placement = localPlacementRegex.Match(interestLine).Groups["axis2Placement"].Value;
                    }
                }

                // get the cartesianpoint line from the ifc data
                foreach (string interestLine in interestLines["ifcaxis2placement3d"])
                {
                    // An unresolved earlier step leaves "#=", which no line starts with, so the
                    // result stays "".
                    if (interestLine.StartsWith("#" + axis2Placement + "="))
                    {
                        cartesianPoint = axis2Placement3DRegex.Match(interestLine).Groups["cartesianPoint"].Value;
                    }
                }

                // get the cartesianpoint line from the ifc data
                foreach (string interestLine in interestLines["ifccartesianpoint"])
                {
                    if (interestLine.StartsWith("#" + cartesianPoint + "="))
                    {
                        cartesianPointLine = interestLine;
                    }
                }
            }

            return cartesianPointLine;
        }

        /// <summary>
        /// Same chain as for the site, starting at the proxy line that contains guidString in
        /// single quotes. The quotes stop a GUID that merely contains guidString from matching.
        /// With several matches the last one's point wins, and no match gives "".
        /// </summary>
        public static string GetProxyCartesianPointLine(Dictionary<string, List<string>> interestLines, string guidString)
        {
            string cartesianPoint = "";
            string cartesianPointLine = "";

            // regex for the IFCBUILDINGELEMENTPROXY -lines
            Regex proxyRegex = new Regex(@"#\d+=IFCBUILDINGELEMENTPROXY\('(?<guid>\S+)',[^,]+,[^,]+,[^,]*,[^,]*,#(?<localPlacement>\d+),[^,]+,[^,]*,.*\);", RegexOptions.IgnoreCase);

            // regex for the ifclocalplacement -line that links to the ifcaxis2placement3d -line
            Regex localPlacementRegex = new Regex(@"#(?<lineNumber>\d+)=IFCLOCALPLACEMENT\([^,]+,#(?<axis2Placement>\d+)\);", RegexOptions.IgnoreCase);

            // regex for the ifcaxis2placement3d -line
            Regex axis2Placement3DRegex = new Regex(@"#(?<lineNumber>\d+)=IFCAXIS2PLACEMENT3D\(#(?<cartesianPoint>\d+),[^,]+,[^,]+\);", RegexOptions.IgnoreCase);

            // find the ifcbuildingelementproxy line that has the guidString
            foreach (string interestLine in interestLines["ifcbuildingelementproxy"])
            {
                if (interestLine.Contains("'" + guidString + "'"))
                {
                    // get the localplacement line from the ifc data
                    string localPlacement = proxyRegex.Match(interestLine).Groups["localPlacement"].Value;

                    // get the axis2placement line from the ifc data
                    string axis2Placement = "";
                    foreach (string localPlacementLine in interestLines["ifclocalplacement"])
                    {
                        if (localPlacementLine.Contains("#" + localPlacement + "="))
                        {
                            axis2Placement = localPlacementRegex.Match(localPlacementLine).Groups["axis2Placement"].Value;
                        }
                    }

                    // get the cartesianpoint line from the ifc data
                    foreach (string axis2PlacementLine in interestLines["ifcaxis2placement3d"])
                    {
                        if (axis2PlacementLine.Contains("#" + axis2Placement + "="))
                        {
                            cartesianPoint = axis2Placement3DRegex.Match(axis2PlacementLine).Groups["cartesianPoint"].Value;
                        }
                    }

                    // get the cartesianpoint line from the ifc data
                    foreach (string pointLine in interestLines["ifccartesianpoint"])
                    {
                        if (pointLine.Contains("#" + cartesianPoint + "="))
                        {
                            cartesianPointLine = pointLine;
                        }
                    }
                }

            }

            return cartesianPointLine;
        }

        /// <summary>
        /// Sets GlobalVariables.unitCoefficient to model units per metre: 1000 for MILLI, 100 for
        /// CENTI and 1 for metres ("$", empty prefix group), so 2500 mm / 1000 = 2.5 m. Other
        /// prefixes leave the value as it was.
        /// </summary>
        public static void GetLengthUnitCoefficient(Dictionary<string, List<string>> interestLines)
        {
            // regex for the IFCSIUNIT -line
            Regex siUnitRegex = new Regex(@"#\d+=IFCSIUNIT\(\*,\.LENGTHUNIT\.,(\.(?<prefix>\w+)\.|\$),\.(?<unit>\w+)\.\);", RegexOptions.IgnoreCase);

            // loop thru the ifcsiunit lines to get the length unit coefficient
            foreach (string interestLine in interestLines["ifcsiunit"])
            {

                // get the lengthunit line from the ifc data
                Match siUnitMatch = siUnitRegex.Match(interestLine);

                if (siUnitMatch.Success)
                {
                    string prefix = siUnitMatch.Groups["prefix"].Value;
                    string unit = siUnitMatch.Groups["unit"].Value;

                    // Every matching line is applied in order, so the last MILLI, CENTI or metre
                    // length unit wins.
                    if (prefix == "MILLI")
                        GlobalVariables.unitCoefficient = 1000;
                    else if (prefix == "CENTI")
                        GlobalVariables.unitCoefficient = 100;
                    else if (prefix == "")
                        GlobalVariables.unitCoefficient = 1;
                }
            }

        }

        /// <summary>
        /// Returns the lines that contain the photo links. This method gets the lines from the interestLines dictionary that contain "ifcpropertysinglevalue"
        /// and if they also contain localizer.linkpropertyname query the line number and the link stuff and add it to the return list object.
        /// </summary>
        /// <param name="interestLines"></param>
        /// <returns>List of all lines containing photo link data</returns>
        public static List<string> GetPhotoLinkLines(Dictionary<string, List<string>> interestLines)
        {
            // Matches only a property with "$" description, an IFCURIREFERENCE value and "$" unit.
            // Other value types are skipped.
            Regex photoLinkRegex = new Regex(@"#(?<lineNumber>\d+)=IFCPROPERTYSINGLEVALUE\('(?<propertyName>[^']*)',\$\s*,\s*IFCURIREFERENCE\('(?<link>[^']*)'\),\$\);", RegexOptions.IgnoreCase);
            List<string> photoLinkLines = new List<string>();
            // loop thru the ifcpropertysinglevalue lines to get the photo link data
            foreach (string interestLine in interestLines["ifcpropertysinglevalue"])
            {
                Match photoLinkMatch = photoLinkRegex.Match(interestLine);
                if (photoLinkMatch.Success)
                {
                    string propertyName = photoLinkMatch.Groups["propertyName"].Value;

                    // check if the property name is the same as in the localizer.linkpropertyname
                    if (propertyName == Localizer.linkPropertyName)
                    {
                        // Kept only when the name equals Localizer.linkPropertyName exactly, case
                        // included. The whole line is returned, not just the link.
                        photoLinkLines.Add(interestLine);
                    }
                }
            }


            return photoLinkLines;
        }

        /// <summary>
        /// A function for replacing the interestLines in the ifcData string with the new  interestLines that have been replaced with the
        /// <code>GetIfcSiteCartesianPointLine</code> and <code>GetProxyCartesianPointLine</code> functions.
        /// </summary>
        /// <param name="ifcData">The string containing all the IFC data</param>
        /// <param name="replacements">Dictionary containing key, value pair to replace</param>
        /// <returns>Returns the list of lines with the replaced lines</returns>
        public static List<string> ReplaceLines(string ifcData, Dictionary<string, string> replacements)
        {
            // Keys must equal whole trimmed lines, and text inside a line is never replaced.
            string[] lines = ifcData.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            // create a new list to hold the replaced lines
            List<string> replacedLines = new List<string>();

            // replace the lines
            foreach (string line in lines)
            {
                // The output has one entry per input line in the same order. Untouched lines come
                // back trimmed, and replacement values come back as given. The list is not
                // rejoined here.
                if (replacements.ContainsKey(line.Trim()))
                {
                    replacedLines.Add(replacements[line.Trim()]);
                }
                else
                {
                    replacedLines.Add(line.Trim());
                }
            }

            // return the replaced lines
            return replacedLines;

        }








    }
}
