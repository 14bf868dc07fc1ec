/*
 * Translates integer color indices into three-element double arrays and back again, using one
 * static dictionary that is filled once when the type initializes and that none of the methods
 * here modify. MapColors goes from index to array with a single hash lookup. GetColorIndexByValue
 * goes the other way by scanning the entries and handing each stored array to IsArrayEqual with a
 * fixed tolerance. Every stored array has three components between 0 and 1, so the reverse lookup
 * only finds arrays given on that same scale. Several indices share an identical array, so the two
 * directions undo each other only for indices whose array occurs once.
 */
using System;
using System.Collections.Generic;

namespace ifc_photo
{
    /// <summary>
    /// The table has keys 0 through 255 with no gaps. Rows 10 to 249 come in blocks of ten. Within
    /// a block, each odd key's array is the even key before it with its smaller components raised
    /// toward the largest: 10 {1, 0, 0} becomes 11 {1, 0.666666667, 0.666666667}. The even keys get
    /// darker step by step, with the largest component going 1, 0.741176471, 0.505882353,
    /// 0.407843137 and 0.309803922 across 10, 12, 14, 16 and 18. Keys 0, 7, 8, 9 and 250 to 255
    /// hold arrays whose three components are equal. The field is readonly but its arrays are not,
    /// so their contents can still be changed.
    /// </summary>
    class ColorMapper
    {
        // Map local color values (local is AutoCAD)
        private static readonly Dictionary<int, double[]> AutoCadToIfcColorMap = new Dictionary<int, double[]>
        {
            { 0, new double[] {0, 0, 0} },  // black (white)
            { 1, new double[] {1, 0, 0} },  // red
            { 2, new double[] {1, 1, 0} },  // yellow
            { 3, new double[] {0, 1, 0} },  // green
            { 4, new double[] {0, 1, 1} },  // cyan
            { 5, new double[] {0, 0, 1} },  // blue
            { 6, new double[] {1, 0, 1} },  // magenta
            { 7, new double[] {1, 1, 1} },  // white (black)
            { 8, new double[] {0.254901961, 0.254901961, 0.254901961} },
            { 9, new double[] {0.501960784, 0.501960784, 0.501960784} },
            { 10, new double[] {1, 0, 0} },  // red 
            { 11, new double[] {1, 0.666666667, 0.666666667} },
            { 12, new double[] {0.741176471, 0, 0} },
            { 13, new double[] {0.741176471, 0.494117647, 0.494117647} },
            { 14, new double[] {0.505882353, 0, 0} },
            { 15, new double[] {0.505882353, 0.337254902, 0.337254902} },
            { 16, new double[] {0.407843137, 0, 0} },
            { 17, new double[] {0.407843137, 0.270588235, 0.270588235} },
            { 18, new double[] {0.309803922, 0, 0} },
            { 19, new double[] {0.309803922, 0.207843137, 0.207843137} },
            { 20, new double[] {1, 0.247058824, 0} },
            { 21, new double[] {1, 0.749019608, 0.666666667} },
            { 22, new double[] {0.741176471, 0.180392157, 0} },
            { 23, new double[] {0.741176471, 0.552941176, 0.494117647} },
            { 24, new double[] {0.505882353, 0.121568627, 0} },
            { 25, new double[] {0.505882353, 0.376470588, 0.337254902} },
            { 26, new double[] {0.407843137, 0.098039216, 0} },
            { 27, new double[] {0.407843137, 0.305882353, 0.270588235} },
            { 28, new double[] {0.309803922, 0.074509804, 0} },
            { 29, new double[] {0.309803922, 0.231372549, 0.207843137} },
            { 30, new double[] {1, 0.498039216, 0} },
            { 31, new double[] {1, 0.831372549, 0.666666667} },
            { 32, new double[] {0.741176471, 0.368627451, 0} },
            { 33, new double[] {0.741176471, 0.615686275, 0.494117647} },
            { 34, new double[] {0.505882353, 0.250980392, 0} },
            { 35, new double[] {0.505882353, 0.419607843, 0.337254902} },
            { 36, new double[] {0.407843137, 0.203921569, 0} },
            { 37, new double[] {0.407843137, 0.337254902, 0.270588235} },
            { 38, new double[] {0.309803922, 0.152941176, 0} },
            { 39, new double[] {0.309803922, 0.258823529, 0.207843137} },
            { 40, new double[] {1, 0.749019608, 0} },
            { 41, new double[] {1, 0.917647059, 0.666666667} },
            { 42, new double[] {0.741176471, 0.552941176, 0} },
            { 43, new double[] {0.741176471, 0.678431373, 0.494117647} },
            { 44, new double[] {0.505882353, 0.376470588, 0} },
            { 45, new double[] {0.505882353, 0.462745098, 0.337254902} },
            { 46, new double[] {0.407843137, 0.305882353, 0} },
            { 47, new double[] {0.407843137, 0.37254902, 0.270588235} },
            { 48, new double[] {0.309803922, 0.231372549, 0} },
            { 49, new double[] {0.309803922, 0.28627451, 0.207843137} },
            { 50, new double[] {1, 1, 0} },  // yellow 
            { 51, new double[] {1, 1, 0.666666667} },
            { 52, new double[] {0.741176471, 0.741176471, 0} },
            { 53, new double[] {0.741176471, 0.741176471, 0.494117647} },
            { 54, new double[] {0.505882353, 0.505882353, 0} },
            { 55, new double[] {0.505882353, 0.505882353, 0.337254902} },
            { 56, new double[] {0.407843137, 0.407843137, 0} },
            { 57, new double[] {0.407843137, 0.407843137, 0.270588235} },
            { 58, new double[] {0.309803922, 0.309803922, 0} },
            { 59, new double[] {0.309803922, 0.309803922, 0.207843137} },
            { 60, new double[] {0.749019608, 1, 0} },
            { 61, new double[] {0.917647059, 1, 0.666666667} },
            { 62, new double[] {0.552941176, 0.741176471, 0} },
            { 63, new double[] {0.678431373, 0.741176471, 0.494117647} },
            { 64, new double[] {0.376470588, 0.505882353, 0} },
            { 65, new double[] {0.462745098, 0.505882353, 0.337254902} },
            { 66, new double[] {0.305882353, 0.407843137, 0} },
            { 67, new double[] {0.37254902, 0.407843137, 0.270588235} },
            { 68, new double[] {0.231372549, 0.309803922, 0} },
            { 69, new double[] {0.28627451, 0.309803922, 0.207843137} },
            { 70, new double[] {0.498039216, 1, 0} },
            { 71, new double[] {0.831372549, 1, 0.666666667} },
            { 72, new double[] {0.368627451, 0.741176471, 0} },
            { 73, new double[] {0.615686275, 0.741176471, 0.494117647} },
            { 74, new double[] {0.250980392, 0.505882353, 0} },
            { 75, new double[] {0.419607843, 0.505882353, 0.337254902} },
            { 76, new double[] {0.203921569, 0.407843137, 0} },
            { 77, new double[] {0.337254902, 0.407843137, 0.270588235} },
            { 78, new double[] {0.152941176, 0.309803922, 0} },
            { 79, new double[] {0.258823529, 0.309803922, 0.207843137} },
            { 80, new double[] {0.247058824, 1, 0} },
            { 81, new double[] {0.749019608, 1, 0.666666667} },
            { 82, new double[] {0.180392157, 0.741176471, 0} },
            { 83, new double[] {0.552941176, 0.741176471, 0.494117647} },
            { 84, new double[] {0.121568627, 0.505882353, 0} },
            { 85, new double[] {0.376470588, 0.505882353, 0.337254902} },
            { 86, new double[] {0.098039216, 0.407843137, 0} },
            { 87, new double[] {0.305882353, 0.407843137, 0.270588235} },
            { 88, new double[] {0.074509804, 0.309803922, 0} },
            { 89, new double[] {0.231372549, 0.309803922, 0.207843137} },
            { 90, new double[] {0, 1, 0} },  // green 
            { 91, new double[] {0.666666667, 1, 0.666666667} },
            { 92, new double[] {0, 0.741176471, 0} },
            { 93, new double[] {0.494117647, 0.741176471, 0.494117647} },
            { 94, new double[] {0, 0.505882353, 0} },
            { 95, new double[] {0.337254902, 0.505882353, 0.337254902} },
            { 96, new double[] {0, 0.407843137, 0} },
            { 97, new double[] {0.270588235, 0.407843137, 0.270588235} },
            { 98, new double[] {0, 0.309803922, 0} },
            { 99, new double[] {0.207843137, 0.309803922, 0.207843137} },
            { 100, new double[] {0, 1, 0.247058824} },
            { 101, new double[] {0.666666667, 1, 0.749019608} },
            { 102, new double[] {0, 0.741176471, 0.180392157} },
            { 103, new double[] {0.494117647, 0.741176471, 0.552941176} },
            { 104, new double[] {0, 0.505882353, 0.121568627} },
            { 105, new double[] {0.337254902, 0.505882353, 0.376470588} },
            { 106, new double[] {0, 0.407843137, 0.098039216} },
            { 107, new double[] {0.270588235, 0.407843137, 0.305882353} },
            { 108, new double[] {0, 0.309803922, 0.074509804} },
            { 109, new double[] {0.207843137, 0.309803922, 0.231372549} },
            { 110, new double[] {0, 1, 0.498039216} },
            { 111, new double[] {0.666666667, 1, 0.831372549} },
            { 112, new double[] {0, 0.741176471, 0.368627451} },
            { 113, new double[] {0.494117647, 0.741176471, 0.615686275} },
            { 114, new double[] {0, 0.505882353, 0.250980392} },
            { 115, new double[] {0.337254902, 0.505882353, 0.419607843} },
            { 116, new double[] {0, 0.407843137, 0.203921569} },
            { 117, new double[] {0.270588235, 0.407843137, 0.337254902} },
            { 118, new double[] {0, 0.309803922, 0.152941176} },
            { 119, new double[] {0.207843137, 0.309803922, 0.258823529} },
            { 120, new double[] {0, 1, 0.749019608} },
            { 121, new double[] {0.666666667, 1, 0.917647059} },
            { 122, new double[] {0, 0.741176471, 0.552941176} },
            { 123, new double[] {0.494117647, 0.741176471, 0.678431373} },
            { 124, new double[] {0, 0.505882353, 0.376470588} },
            { 125, new double[] {0.337254902, 0.505882353, 0.462745098} },
            { 126, new double[] {0, 0.407843137, 0.305882353} },
            { 127, new double[] {0.270588235, 0.407843137, 0.37254902} },
            { 128, new double[] {0, 0.309803922, 0.231372549} },
            { 129, new double[] {0.207843137, 0.309803922, 0.28627451} },
            { 130, new double[] {0, 1, 1} },  // cyan 
            { 131, new double[] {0.666666667, 1, 1} },
            { 132, new double[] {0, 0.741176471, 0.741176471} },
            { 133, new double[] {0.494117647, 0.741176471, 0.741176471} },
            { 134, new double[] {0, 0.505882353, 0.505882353} },
            { 135, new double[] {0.337254902, 0.505882353, 0.505882353} },
            { 136, new double[] {0, 0.407843137, 0.407843137} },
            { 137, new double[] {0.270588235, 0.407843137, 0.407843137} },
            { 138, new double[] {0, 0.309803922, 0.309803922} },
            { 139, new double[] {0.207843137, 0.309803922, 0.309803922} },
            { 140, new double[] {0, 0.749019608, 1} },
            { 141, new double[] {0.666666667, 0.917647059, 1} },
            { 142, new double[] {0, 0.552941176, 0.741176471} },
            { 143, new double[] {0.494117647, 0.678431373, 0.741176471} },
            { 144, new double[] {0, 0.376470588, 0.505882353} },
            { 145, new double[] {0.337254902, 0.462745098, 0.505882353} },
            { 146, new double[] {0, 0.305882353, 0.407843137} },
            { 147, new double[] {0.270588235, 0.37254902, 0.407843137} },
            { 148, new double[] {0, 0.231372549, 0.309803922} },
            { 149, new double[] {0.207843137, 0.28627451, 0.309803922} },
            { 150, new double[] {0, 0.498039216, 1} },
            { 151, new double[] {0.666666667, 0.831372549, 1} },
            { 152, new double[] {0, 0.368627451, 0.741176471} },
            { 153, new double[] {0.494117647, 0.615686275, 0.741176471} },
            { 154, new double[] {0, 0.250980392, 0.505882353} },
            { 155, new double[] {0.337254902, 0.419607843, 0.505882353} },
            { 156, new double[] {0, 0.203921569, 0.407843137} },
            { 157, new double[] {0.270588235, 0.337254902, 0.407843137} },
            { 158, new double[] {0, 0.152941176, 0.309803922} },
            { 159, new double[] {0.207843137, 0.258823529, 0.309803922} },
            { 160, new double[] {0, 0.247058824, 1} },
            { 161, new double[] {0.666666667, 0.749019608, 1} },
            { 162, new double[] {0, 0.180392157, 0.741176471} },
            { 163, new double[] {0.494117647, 0.552941176, 0.741176471} },
            { 164, new double[] {0, 0.121568627, 0.505882353} },
            { 165, new double[] {0.337254902, 0.376470588, 0.505882353} },
            { 166, new double[] {0, 0.098039216, 0.407843137} },
            { 167, new double[] {0.270588235, 0.305882353, 0.407843137} },
            { 168, new double[] {0, 0.074509804, 0.309803922} },
            { 169, new double[] {0.207843137, 0.231372549, 0.309803922} },
            { 170, new double[] {0, 0, 1} },  // blue 
            { 171, new double[] {0.666666667, 0.666666667, 1} },
            { 172, new double[] {0, 0, 0.741176471} },
            { 173, new double[] {0.494117647, 0.494117647, 0.741176471} },
            { 174, new double[] {0, 0, 0.505882353} },
            { 175, new double[] {0.337254902, 0.337254902, 0.505882353} },
            { 176, new double[] {0, 0, 0.407843137} },
            { 177, new double[] {0.270588235, 0.270588235, 0.407843137} },
            { 178, new double[] {0, 0, 0.309803922} },
            { 179, new double[] {0.207843137, 0.207843137, 0.309803922} },
            { 180, new double[] {0.247058824, 0, 1} },
            { 181, new double[] {0.749019608, 0.666666667, 1} },
            { 182, new double[] {0.180392157, 0, 0.741176471} },
            { 183, new double[] {0.552941176, 0.494117647, 0.741176471} },
            { 184, new double[] {0.121568627, 0, 0.505882353} },
            { 185, new double[] {0.376470588, 0.337254902, 0.505882353} },
            { 186, new double[] {0.098039216, 0, 0.407843137} },
            { 187, new double[] {0.305882353, 0.270588235, 0.407843137} },
            { 188, new double[] {0.074509804, 0, 0.309803922} },
            { 189, new double[] {0.231372549, 0.207843137, 0.309803922} },
            { 190, new double[] {0.498039216, 0, 1} },
            { 191, new double[] {0.831372549, 0.666666667, 1} },
            { 192, new double[] {0.368627451, 0, 0.741176471} },
            { 193, new double[] {0.615686275, 0.494117647, 0.741176471} },
            { 194, new double[] {0.250980392, 0, 0.505882353} },
            { 195, new double[] {0.419607843, 0.337254902, 0.505882353} },
            { 196, new double[] {0.203921569, 0, 0.407843137} },
            { 197, new double[] {0.337254902, 0.270588235, 0.407843137} },
            { 198, new double[] {0.152941176, 0, 0.309803922} },
            { 199, new double[] {0.258823529, 0.207843137, 0.309803922} },
            { 200, new double[] {0.749019608, 0, 1} },
            { 201, new double[] {0.917647059, 0.666666667, 1} },
            { 202, new double[] {0.552941176, 0, 0.741176471} },
            { 203, new double[] {0.678431373, 0.494117647, 0.741176471} },
            { 204, new double[] {0.376470588, 0, 0.505882353} },
            { 205, new double[] {0.462745098, 0.337254902, 0.505882353} },
            { 206, new double[] {0.305882353, 0, 0.407843137} },
            { 207, new double[] {0.37254902, 0.270588235, 0.407843137} },
            { 208, new double[] {0.231372549, 0, 0.309803922} },
            { 209, new double[] {0.28627451, 0.207843137, 0.309803922} },
            { 210, new double[] {1, 0, 1} },  // magenta 
            { 211, new double[] {1, 0.666666667, 1} },
            { 212, new double[] {0.741176471, 0, 0.741176471} },
            { 213, new double[] {0.741176471, 0.494117647, 0.741176471} },
            { 214, new double[] {0.505882353, 0, 0.505882353} },
            { 215, new double[] {0.505882353, 0.337254902, 0.505882353} },
            { 216, new double[] {0.407843137, 0, 0.407843137} },
            { 217, new double[] {0.407843137, 0.270588235, 0.407843137} },
            { 218, new double[] {0.309803922, 0, 0.309803922} },
            { 219, new double[] {0.309803922, 0.207843137, 0.309803922} },
            { 220, new double[] {1, 0, 0.749019608} },
            { 221, new double[] {1, 0.666666667, 0.917647059} },
            { 222, new double[] {0.741176471, 0, 0.552941176} },
            { 223, new double[] {0.741176471, 0.494117647, 0.678431373} },
            { 224, new double[] {0.505882353, 0, 0.376470588} },
            { 225, new double[] {0.505882353, 0.337254902, 0.462745098} },
            { 226, new double[] {0.407843137, 0, 0.305882353} },
            { 227, new double[] {0.407843137, 0.270588235, 0.37254902} },
            { 228, new double[] {0.309803922, 0, 0.231372549} },
            { 229, new double[] {0.309803922, 0.207843137, 0.28627451} },
            { 230, new double[] {1, 0, 0.498039216} },
            { 231, new double[] {1, 0.666666667, 0.831372549} },
            { 232, new double[] {0.741176471, 0, 0.368627451} },
            { 233, new double[] {0.741176471, 0.494117647, 0.615686275} },
            { 234, new double[] {0.505882353, 0, 0.250980392} },
            { 235, new double[] {0.505882353, 0.337254902, 0.419607843} },
            { 236, new double[] {0.407843137, 0, 0.203921569} },
            { 237, new double[] {0.407843137, 0.270588235, 0.337254902} },
            { 238, new double[] {0.309803922, 0, 0.152941176} },
            { 239, new double[] {0.309803922, 0.207843137, 0.258823529} },
            { 240, new double[] {1, 0, 0.247058824} },
            { 241, new double[] {1, 0.666666667, 0.749019608} },
            { 242, new double[] {0.741176471, 0, 0.180392157} },
            { 243, new double[] {0.741176471, 0.494117647, 0.552941176} },
            { 244, new double[] {0.505882353, 0, 0.121568627} },
            { 245, new double[] {0.505882353, 0.337254902, 0.376470588} },
            { 246, new double[] {0.407843137, 0, 0.098039216} },
            { 247, new double[] {0.407843137, 0.270588235, 0.305882353} },
            { 248, new double[] {0.309803922, 0, 0.074509804} },
            { 249, new double[] {0.309803922, 0.207843137, 0.231372549} },
            { 250, new double[] {0.2, 0.2, 0.2} },
            { 251, new double[] {0.31372549, 0.31372549, 0.31372549} },
            { 252, new double[] {0.411764706, 0.411764706, 0.411764706} },
            { 253, new double[] {0.509803922, 0.509803922, 0.509803922} },
            { 254, new double[] {0.745098039, 0.745098039, 0.745098039} },
            { 255, new double[] {1, 1, 1} }  // white
	     };

        // Map local color values (local is AutoCAD)
        public static double[] MapColors(int colorIndex)
        {
            // TryGetValue's boolean result is ignored. For a key outside 0 to 255, such as -1 or
            // 256, the out variable keeps its default, so the method returns null instead of
            // throwing, and callers must check for that. For a key in range, the variable receives
            // the array stored in the dictionary itself rather than a copy.
            AutoCadToIfcColorMap.TryGetValue(colorIndex, out double[] rgb);
            // The returned reference is the one held in the shared table. Writing into it, for
            // example setting rgb[0] = 0 after MapColors(1), changes what every later MapColors(1)
            // and GetColorIndexByValue call sees for the rest of the process. Copying the array
            // before altering it keeps the table intact.
            return rgb;
        }

        // Map local color values (local is AutoCAD)
        public static int? GetColorIndexByValue(double[] value)
        {
            // The scan is linear over the 256 entries and stops at the first match, so a miss
            // always costs a full pass. Which entry counts as first depends on the Dictionary's
            // enumeration order, which this class does not set itself.
            foreach (var kvp in AutoCadToIfcColorMap)
            {
                // Each stored array is compared with the caller's array to within 1e-8 per
                // component. The table values carry nine decimals, so the input must agree to
                // about that precision. For example, 0.2549 against key 8's 0.254901961 differs by
                // about 2e-6 and fails, while 0.254901961 itself matches. A null value throws
                // inside IsArrayEqual when its Length is read, and an array whose length is not
                // three matches nothing.
                if (IsArrayEqual(kvp.Value, value, 1e-8))
                {
                    // Returns on the first hit even when other keys hold the same array. For {1,
                    // 0, 0}, both 1 and 10 match, and for {1, 1, 1}, both 7 and 255 match; the
                    // same goes for 2 and 50, 3 and 90, 4 and 130, 5 and 170, and 6 and 210. The
                    // key returned is whichever one the enumeration reaches first. So calling
                    // MapColors(10) and passing the result here need not give back 10.
                    return kvp.Key;
                }
            }
            // The nullable return type lets a miss be told apart from a real match on index 0,
            // which maps to {0, 0, 0}. Callers must check HasValue before using the index.
            return null; // Return null if the value is not found
        }

        /// <summary>
        /// Compares two arrays element by element. They count as equal when they have the same
        /// length and no pair of components at the same position differs by more than tolerance.
        /// Neither array may be null, because Length is read from both before anything else. Two
        /// empty arrays compare equal, since the loop body never runs.
        /// </summary>
        public static bool IsArrayEqual(double[] array1, double[] array2, double tolerance)
        {
            // A length mismatch returns false at once. This also keeps the loop from reading past
            // the end of array2 when array1 is longer.
            if (array1.Length != array2.Length) return false;
            // The loop is bounded by array1's length, which the check above has made equal to
            // array2's.
            for (int i = 0; i < array1.Length; i++)
            {
                // The test is strictly greater than, so a difference exactly equal to tolerance
                // still counts as a match: with tolerance 0.5, the values 1 and 0.5 are equal but
                // 1 and 0.4 are not. A NaN difference never exceeds tolerance, so a NaN component
                // never causes a mismatch. A negative tolerance makes every non-empty pair fail.
                if (Math.Abs(array1[i] - array2[i]) > tolerance) return false;
            }
            // Reached only when the lengths agree and every component lies within tolerance, which
            // includes the case of two empty arrays.
            return true;
        }
    }
}
