using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ifc_photo
{
    class DataLine
    {
        public DataLine(Int32 lineNumber, String entity, String attributes)
        {
            LineNumber = lineNumber;
            Entity = entity;
            Attributes = attributes;
        }
        public Int32 LineNumber { get; set; }
        public String Entity { get; set; }
        public String Attributes { get; set; }

        // Define patterns for matching data lines
        static readonly Regex LineRegex = new Regex(@"^(#\d+)\s*=\s*(\w+)\((.*)\);", RegexOptions.Compiled);

        // Define a regex pattern that matches an IFC attribute. Handles the following cases:
        // - Strings enclosed in single quotes
        // - c values: float, ints, enums, or logical
        // - Attribute references to other data lines
        // - NULL or $
        // - Terms enclosed in a parentheses, and strings of tuples and lists (separated by a comma)
        // - A function (without nested parenthesis)
        // - Values that might be appended to OPTIONAL attributes
        static readonly Regex AttributesRegex = new Regex(@"((?<=[\(\s])([^,(]+)|(\([^()]+\))|'([^)']+)'|'([^']+)'|(\([^,]+\))|\w+\([^(]+\)|([^,()]+)|(\w+((\d*\.\d*)|(#\d+)|(\d+)|(\w+))))", RegexOptions.Compiled);

        // Parse a data line into an object with line number, entity, and attributes
        public static DataLine ParseDataLine(string line)
        {
            var match = LineRegex.Match(line);

            // If the line does not match the pattern, every group is empty and Int32.Parse throws
            // FormatException, so only data lines such as "#12=IFCWALL(...);" may be passed. The
            // greedy (.*) runs to the last ");" on the line. For example
            // "#5=IFCCARTESIANPOINT((0.,0.,0.));" gives 5, IFCCARTESIANPOINT and "(0.,0.,0.)".
            Int32 lineNumber = Int32.Parse(match.Groups[1].Value.Replace("#", ""));
            String entity = match.Groups[2].Value;
            String attributes = match.Groups[3].Value;

            return new DataLine(lineNumber, entity, attributes);
        }

        // Function to parse ifc line attributes string into a mixed List containing both string[] and string
        public static List<object> ParseDataLineAttributes(string dataLineAttributes)
        {
            List<object> dataLineAttributesList = new List<object>();

            foreach (Match match in AttributesRegex.Matches(dataLineAttributes))
            {
                if (match.Value.StartsWith("("))
                {
                    // Trim strips every leading and trailing parenthesis and space, and the split
                    // is flat, so "(#1,#2)" becomes ["#1","#2"] and any nesting inside the group
                    // is lost. The list therefore holds only string and string[] items.
                    string[] subMatch = match.Value.Trim(new char[] { '(', ')', ' ' })
                                        .Split(',')
                                        .Select(sub => sub.Trim())
                                        .ToArray();

                    dataLineAttributesList.Add(subMatch);
                }
                else
                {
                    dataLineAttributesList.Add(match.Value);
                }
            }

            return dataLineAttributesList;
        }

        // Create new data line syntax 
        public static string CreateDataLine(DataLine line)
        {
            // Writes no spaces around "=" and ends with "\n" alone, so a parsed line is not
            // reproduced byte for byte.
            return String.Format("#{0}={1}({2});\n", line.LineNumber, line.Entity, line.Attributes);
        }
    }

}
