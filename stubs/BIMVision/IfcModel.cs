// Stand-in for BIM Vision's model reading: just enough of an IFC (STEP) file for the viewer's
// object list and properties. BIM Vision itself is not rebuilt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace BIMVision
{
    /// <summary>
    /// Parses an IFC (STEP) file with regular expressions into numbered statements and keeps as
    /// objects only the IFCPROJECT lines and the lines whose first attribute is a quoted
    /// 22-character GlobalId and whose sixth attribute references a placement. Their properties are
    /// read only as single values reached through IFCRELDEFINESBYPROPERTIES. Unlike BIM Vision, it
    /// builds no geometry.
    /// </summary>
    public class IfcObject
    {
        public OBJECT_ID Id;
        public IfcModel Model;
        public int Line;
        public string Entity;
        public string GlobalId;
        public string Name;

        public List<KeyValuePair<string, string>> Identity()
        {
            return new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("GlobalId", GlobalId),
                new KeyValuePair<string, string>("Entity", Entity),
                new KeyValuePair<string, string>("Line", "#" + Line),
                new KeyValuePair<string, string>("Name", Name),
            };
        }
    }

    public class IfcModel
    {
        public readonly string Path;
        public readonly string Schema;
        public readonly List<IfcObject> Objects = new List<IfcObject>();
        public IfcObject Project;
        private readonly Dictionary<int, KeyValuePair<string, List<string>>> lines = new Dictionary<int, KeyValuePair<string, List<string>>>();

        private static readonly Regex statementRegex = new Regex(@"^#(\d+)\s*=\s*(\w+)\s*\((.*)\)$", RegexOptions.Singleline);
        private static readonly Regex encodedRegex = new Regex(@"''|\\\\|\\X2\\((?:[0-9A-Fa-f]{4})+)\\X0\\");

        public IfcModel(string path, ref ulong nextId)
        {
            Path = path;
            string text = File.ReadAllText(path);
            Match schema = Regex.Match(text, @"FILE_SCHEMA\s*\(\s*\(\s*'([^']*)'");
            Schema = schema.Success ? schema.Groups[1].Value : "";
            foreach (string statement in Split(text, ';'))
            {
                Match match = statementRegex.Match(statement.Trim());
                if (match.Success)
                {
                    lines[int.Parse(match.Groups[1].Value)] = new KeyValuePair<string, List<string>>(match.Groups[2].Value.ToUpperInvariant(), Split(match.Groups[3].Value, ','));
                }
            }
            foreach (var line in lines.OrderBy(pair => pair.Key))
            {
                List<string> attributes = line.Value.Value;
                bool isProject = line.Value.Key == "IFCPROJECT";
                bool isProduct = attributes.Count > 5 && Regex.IsMatch(attributes[0], @"^'[0-9A-Za-z_$]{22}'$")
                    && lines.TryGetValue(References(attributes[5]).FirstOrDefault(), out var placement) && placement.Key.EndsWith("PLACEMENT");
                if (isProject || isProduct)
                {
                    var obj = new IfcObject { Id = new OBJECT_ID { id = nextId++ }, Model = this, Line = line.Key, Entity = line.Value.Key, GlobalId = Decode(attributes[0]), Name = attributes.Count > 2 ? Decode(attributes[2]) : "" };
                    Objects.Add(obj);
                    if (isProject && Project == null)
                    {
                        Project = obj;
                    }
                }
            }
        }

        /// <summary>
        /// The single values of the property sets related to the object, in their order; the
        /// project also gets its schema as "Schema Identifiers".
        /// </summary>
        public List<KeyValuePair<string, string>> PropertiesOf(IfcObject obj)
        {
            var properties = new List<KeyValuePair<string, string>>();
            if (obj == Project)
            {
                properties.Add(new KeyValuePair<string, string>("Schema Identifiers", Schema));
            }
            foreach (var relation in lines.Values.Where(line => line.Key == "IFCRELDEFINESBYPROPERTIES"))
            {
                if (!References(relation.Value[4]).Contains(obj.Line) || !lines.TryGetValue(References(relation.Value[5]).FirstOrDefault(), out var propertySet) || propertySet.Key != "IFCPROPERTYSET")
                {
                    continue;
                }
                foreach (int reference in References(propertySet.Value[4]))
                {
                    if (lines.TryGetValue(reference, out var property) && property.Key == "IFCPROPERTYSINGLEVALUE")
                    {
                        properties.Add(new KeyValuePair<string, string>(Decode(property.Value[0]), Decode(property.Value[2])));
                    }
                }
            }
            return properties;
        }

        private static List<int> References(string attribute)
        {
            return Regex.Matches(attribute, @"#(\d+)").Cast<Match>().Select(match => int.Parse(match.Groups[1].Value)).ToList();
        }

        /// <summary>
        /// A STEP value as text: a type wrapper such as IFCLABEL('…') and the quotes are removed,
        /// and the STEP string escapes are decoded.
        /// </summary>
        public static string Decode(string attribute)
        {
            string value = attribute.Trim();
            Match wrapped = Regex.Match(value, @"^[A-Za-z0-9_]+\((.*)\)$", RegexOptions.Singleline);
            if (wrapped.Success)
            {
                value = wrapped.Groups[1].Value.Trim();
            }
            if (value == "$" || value == "*")
            {
                return "";
            }
            if (value.Length < 2 || !value.StartsWith("'") || !value.EndsWith("'"))
            {
                return value;
            }
            return encodedRegex.Replace(value.Substring(1, value.Length - 2), match =>
            {
                if (match.Value == "''")
                {
                    return "'";
                }
                if (match.Value == "\\\\")
                {
                    return "\\";
                }
                string hex = match.Groups[1].Value;
                var decoded = new StringBuilder();
                for (int i = 0; i < hex.Length; i += 4)
                {
                    decoded.Append((char)Convert.ToInt32(hex.Substring(i, 4), 16));
                }
                return decoded.ToString();
            });
        }

        /// <summary>
        /// Splits at each separator that stands outside quotes and parentheses.
        /// </summary>
        private static List<string> Split(string text, char separator)
        {
            var parts = new List<string>();
            var part = new StringBuilder();
            bool quoted = false;
            int depth = 0;
            foreach (char c in text)
            {
                if (c == '\'')
                {
                    quoted = !quoted;
                }
                else if (!quoted && c == '(')
                {
                    depth++;
                }
                else if (!quoted && c == ')')
                {
                    depth--;
                }
                if (!quoted && depth == 0 && c == separator)
                {
                    parts.Add(part.ToString().Trim());
                    part.Clear();
                }
                else
                {
                    part.Append(c);
                }
            }
            parts.Add(part.ToString().Trim());
            return parts;
        }
    }
}
