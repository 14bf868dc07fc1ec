/*
 * Builds a complete IFC STEP file in memory and writes it in one step. A local Add numbers each
 * entity in the order it is created: shared entities first (owner history, units, world placement,
 * context, project and site), then the style, then for each photo with GPS data a placement, an
 * extruded profile and a property set. A photo with a view direction gets an arrow profile; one
 * without gets a square. The markers are then placed in the site, and the header and entity lines
 * are written together. Positions come from ToKrovakEastNorth; Real formats every number, and
 * NewGlobalId gives every rooted entity its id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ifc_photo;

namespace InteractiveIfcPhotoProject
{
    /// <summary>
    /// Writes the marker file: one IFCBUILDINGELEMENTPROXY named Photo per geotagged photo, one
    /// entity a line, as IfcWriter and IfcFileReader read them back.
    /// </summary>
    public class IfcModification
    {
        /// <summary>
        /// The 64 GlobalId characters, indexed by a 6-bit value from 0 to 63. NewGlobalId depends
        /// on this exact order.
        /// </summary>
        private const string globalIdCharacters = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";

        /// <summary>
        /// Writes a marker for every photo in GlobalVariables.selectedPath that has a latitude and
        /// a longitude; photos without them are logged and skipped.
        /// </summary>
        public static void WritePhotoMarkers(string ifcPath)
        {
            var lines = new List<string>();
            // Numbers each entity by its position in the list and returns that number: the first
            // Add writes "#1=IFCPERSON(...);" and returns 1. Every reference is taken from an
            // earlier Add's return value, so a referenced entity always comes before the one using
            // it.
            int Add(string entity)
            {
                lines.Add("#" + (lines.Count + 1) + "=" + entity + ";");
                return lines.Count;
            }

            // Only marker geometry is scaled by this value. The property values below stay in
            // metres.
            double coefficient = GlobalVariables.unitCoefficient;
            // The shared entities come out in a fixed order. The person is #1, the organization #2
            // and the application #3. Then come the person and organization #4, the owner history
            // #5, the SI unit #6 and the unit assignment #7. The world placement is #11, the
            // context #13, the project #14, the site placement #15, the site #16 and the
            // aggregation #17.
            int person = Add("IFCPERSON($,$,'',$,$,$,$,$)");
            int organization = Add("IFCORGANIZATION($,'IFC Photo',$,$,$)");
            int application = Add("IFCAPPLICATION(#" + organization + ",'1.1.0.0','IFC Photo','ifc_photo')");
            // C# evaluates the concatenation from left to right, so the inner Add for the person
            // and organization runs first and gets the lower number (#4), and the owner history
            // gets #5. The last field is the creation time in Unix seconds.
            int owner = Add("IFCOWNERHISTORY(#" + Add("IFCPERSONANDORGANIZATION(#" + person + ",#" + organization + ",$)") + ",#" + application
                + ",$,.ADDED.,$,$,$," + DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ")");
            // With "cm" this gives IFCSIUNIT(*,.LENGTHUNIT.,.CENTI.,.METRE.); with "m" the prefix
            // is $.
            int units = Add("IFCUNITASSIGNMENT((#" + Add("IFCSIUNIT(*,.LENGTHUNIT.," + GlobalVariables.prefix + "," + GlobalVariables.unit + ")") + "))");
            int origin = Add("IFCCARTESIANPOINT((0.0,0.0,0.0))");
            int zAxis = Add("IFCDIRECTION((0.0,0.0,1.0))");
            int world = Add("IFCAXIS2PLACEMENT3D(#" + origin + ",#" + zAxis + ",#" + Add("IFCDIRECTION((1.0,0.0,0.0))") + ")");
            // A three-dimensional model context with precision 0.00001, the world placement, and a
            // true-north direction of (0,1) along the y axis.
            int context = Add("IFCGEOMETRICREPRESENTATIONCONTEXT($,'Model',3,0.00001,#" + world + ",#" + Add("IFCDIRECTION((0.0,1.0))") + ")");
            int project = Add("IFCPROJECT('" + NewGlobalId() + "',#" + owner + ",'IFC Photo',$,$,$,$,(#" + context + "),#" + units + ")");
            // The site placement has no parent, so it sits at the world origin. Each marker
            // placement below is relative to it.
            int sitePlacement = Add("IFCLOCALPLACEMENT($,#" + world + ")");
            int site = Add("IFCSITE('" + NewGlobalId() + "',#" + owner + ",'Site',$,$,#" + sitePlacement + ",$,$,.ELEMENT.,$,$,$,$,$)");
            Add("IFCRELAGGREGATES('" + NewGlobalId() + "',#" + owner + ",$,$,#" + project + ",(#" + site + "))");

            double[] rgb = GlobalVariables.normalizedRgbValues;
            // normalizedRgbValues needs at least three entries, one for each RGB component.
            int colour = Add("IFCCOLOURRGB($," + Real(rgb[0]) + "," + Real(rgb[1]) + "," + Real(rgb[2]) + ")");
            int rendering = Add("IFCSURFACESTYLERENDERING(#" + colour + "," + Real((double)GlobalVariables.transparency) + ",$,$,$,$,$,$,.NOTDEFINED.)");
            int style = Add("IFCSURFACESTYLE('IFC Photo',.BOTH.,(#" + rendering + "))");
            // IFC2X3 styles an item through a presentation style assignment, which IFC4 dropped.
            if (GlobalVariables.ifcVersion == "IFC2X3")
            {
                // From here on, style refers to the assignment, so each styled item below points
                // at whichever entity this version needs.
                style = Add("IFCPRESENTATIONSTYLEASSIGNMENT((#" + style + "))");
            }
            // One 2D placement at the origin, shared by every marker profile. Profiles are centred
            // on it, and the marker position comes from the local placement.
            int profilePlacement = Add("IFCAXIS2PLACEMENT2D(#" + Add("IFCCARTESIANPOINT((0.0,0.0))") + ",$)");

            // Scaled once for all markers, for example 0.5 m in cm gives 50.
            double size = GlobalVariables.userDefinedCubeLength * coefficient;
            double hight = GlobalVariables.userDefinedCubeHight * coefficient;
            var markers = new List<int>();
            // Photos without a latitude or longitude get no entities at all, so they leave no gaps
            // in the numbering.
            foreach (var photo in ExifExtractor.ExtractGpsData(GlobalVariables.selectedPath))
            {
                if (photo.Latitude == null || photo.Longitude == null)
                {
                    Logger.LogMessage("No GPS position, no marker", photo.FileName);
                    continue;
                }
                double[] position = ToKrovakEastNorth(photo.Latitude.Value, photo.Longitude.Value);
                // The stored elevation, or 0 when there is none, is used if the user set the
                // altitude or the photo has no EXIF altitude. Otherwise the height is the EXIF
                // altitude plus the correction, for example 250.0 + -1.5 = 248.5 m.
                double height = GlobalVariables.userDefinedAltitude || photo.Altitude == null
                    ? GlobalVariables.elevation ?? 0 : photo.Altitude.Value + GlobalVariables.altitudeCorrection;

                // Metres are scaled first and the relative coordinates subtracted afterwards, so
                // relCoordX, relCoordY and relCoordZ are in file units, not metres.
                int point = Add("IFCCARTESIANPOINT((" + Real(position[0] * coefficient - GlobalVariables.relCoordX) + ","
                    + Real(position[1] * coefficient - GlobalVariables.relCoordY) + "," + Real(height * coefficient - GlobalVariables.relCoordZ) + "))");
                int placement = Add("IFCLOCALPLACEMENT(#" + sitePlacement + ",#" + Add("IFCAXIS2PLACEMENT3D(#" + point + ",$,$)") + ")");

                int profile;
                if (photo.ImageDirection == null)
                {
                    // A size by size square, centred on the shared 2D placement.
                    profile = Add("IFCRECTANGLEPROFILEDEF(.AREA.,$,#" + profilePlacement + "," + Real(size) + "," + Real(size) + ")");
                }
                else
                {
                    // An arrow pointing the way the photo was taken, in degrees clockwise from north.
                    double angle = photo.ImageDirection.Value * Math.PI / 180;
                    // An arrow one unit across and one unit tall, with its tip at (0, 0.5)
                    // pointing north. The eighth point repeats the first to close the polyline.
                    double[,] arrow = { { 0, 0.5 }, { 0.5, 0 }, { 0.25, 0 }, { 0.25, -0.5 }, { -0.25, -0.5 }, { -0.25, 0 }, { -0.5, 0 }, { 0, 0.5 } };
                    var corners = new List<string>();
                    for (int i = 0; i < arrow.GetLength(0); i++)
                    {
                        // Each point is turned clockwise by the view direction and then scaled by
                        // size. At 90 degrees the tip (0, 0.5) becomes x = 0.5, y = 0, so the
                        // arrow points east.
                        double x = (arrow[i, 0] * Math.Cos(angle) + arrow[i, 1] * Math.Sin(angle)) * size;
                        double y = (arrow[i, 1] * Math.Cos(angle) - arrow[i, 0] * Math.Sin(angle)) * size;
                        corners.Add("#" + Add("IFCCARTESIANPOINT((" + Real(x) + "," + Real(y) + "))"));
                    }
                    profile = Add("IFCARBITRARYCLOSEDPROFILEDEF(.AREA.,$,#" + Add("IFCPOLYLINE((" + string.Join(",", corners) + "))") + ")");
                }
                // The profile is extruded by hight along +z from the world placement, so the solid
                // stands on the marker point.
                int solid = Add("IFCEXTRUDEDAREASOLID(#" + profile + ",#" + world + ",#" + zAxis + "," + Real(hight) + ")");
                // The styled item links the solid to the shared style (or, in IFC2X3, to the style
                // assignment), giving every marker the same colour and transparency.
                Add("IFCSTYLEDITEM(#" + solid + ",(#" + style + "),$)");
                int shape = Add("IFCPRODUCTDEFINITIONSHAPE($,$,(#" + Add("IFCSHAPEREPRESENTATION(#" + context + ",'Body','SweptSolid',(#" + solid + "))") + "))");
                int marker = Add("IFCBUILDINGELEMENTPROXY('" + NewGlobalId() + "',#" + owner + ",'Photo',$,$,#" + placement + ",#" + shape + ",$,$)");
                markers.Add(marker);

                // The stored link is the photo's absolute path. It passes through
                // RepairLinkString, like the file name, so backslashes and non-ASCII characters
                // are valid in a STEP string.
                string photoPath = Path.GetFullPath(Path.Combine(GlobalVariables.selectedPath, photo.FileName));
                var properties = new List<int>
                {
                    Add("IFCPROPERTYSINGLEVALUE('" + Localizer.linkPropertyName + "',$,IFCURIREFERENCE('" + Form1.RepairLinkString(photoPath) + "'),$)"),
                    Add("IFCPROPERTYSINGLEVALUE('" + Localizer.photoNamePropertyName + "',$,IFCLABEL('" + Form1.RepairLinkString(photo.FileName) + "'),$)"),
                    Add("IFCPROPERTYSINGLEVALUE('" + Localizer.timePropertyName + "',$," + (photo.Timestamp == null ? "$" : "IFCLABEL('" + photo.Timestamp.Value.ToString("HH:mm:ss") + "')") + ",$)"),
                    Add("IFCPROPERTYSINGLEVALUE('" + Localizer.xCoordinatePropertyName + "',$,IFCREAL(" + Real(position[0]) + "),$)"),
                    Add("IFCPROPERTYSINGLEVALUE('" + Localizer.yCoordinatePropertyName + "',$,IFCREAL(" + Real(position[1]) + "),$)"),
                    Add("IFCPROPERTYSINGLEVALUE('" + Localizer.zCoordinatePropertyName + "',$,IFCREAL(" + Real(height) + "),$)"),
                };
                // The property values are the unscaled Krovak metres and the metre height, without
                // relCoord subtracted. A missing timestamp gives $, and a present one records only
                // the time of day.
                int propertySet = Add("IFCPROPERTYSET('" + NewGlobalId() + "',#" + owner + ",'IFC Photo',$,(" + string.Join(",", properties.Select(p => "#" + p)) + "))");
                Add("IFCRELDEFINESBYPROPERTIES('" + NewGlobalId() + "',#" + owner + ",$,$,(#" + marker + "),#" + propertySet + ")");
            }
            if (markers.Count > 0)
            {
                // Written only when there are markers, because in the IFC schema this relation
                // needs at least one contained element.
                Add("IFCRELCONTAINEDINSPATIALSTRUCTURE('" + NewGlobalId() + "',#" + owner + ",$,$,(" + string.Join(",", markers.Select(m => "#" + m)) + "),#" + site + ")");
            }

            // The header names the file without its folder, gives the local time, and takes its
            // schema from ifcVersion.
            var file = new List<string>
            {
                "ISO-10303-21;",
                "HEADER;",
                "FILE_DESCRIPTION(('ViewDefinition [CoordinationView]'),'2;1');",
                "FILE_NAME('" + Form1.RepairLinkString(Path.GetFileName(ifcPath)) + "','" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "',(''),(''),'IFC Photo','IFC Photo','');",
                "FILE_SCHEMA(('" + GlobalVariables.ifcVersion + "'));",
                "ENDSEC;",
                "DATA;",
            };
            file.AddRange(lines);
            file.AddRange(new[] { "ENDSEC;", "END-ISO-10303-21;" });
            // The entity lines follow DATA; in the order Add made them. WriteAllLines replaces any
            // existing file at ifcPath.
            File.WriteAllLines(ifcPath, file);
        }

        /// <summary>
        /// WGS84 latitude and longitude in degrees, at height 0, to S-JTSK / Krovak East North
        /// (EPSG:5514) in metres: x grows east and y north.
        /// </summary>
        public static double[] ToKrovakEastNorth(double latitude, double longitude)
        {
            // WGS84 to geocentric coordinates.
            double wgsE2 = (1 / 298.257223563) * (2 - 1 / 298.257223563);
            double phi = latitude * Math.PI / 180;
            double lambda = longitude * Math.PI / 180;
            // The prime vertical radius of curvature of WGS84 at this latitude, with the ellipsoid
            // height taken as 0.
            double wgsN = 6378137.0 / Math.Sqrt(1 - wgsE2 * Math.Sin(phi) * Math.Sin(phi));
            double x = wgsN * Math.Cos(phi) * Math.Cos(lambda);
            double y = wgsN * Math.Cos(phi) * Math.Sin(lambda);
            double z = wgsN * (1 - wgsE2) * Math.Sin(phi);

            // The TOWGS84 transformation of EPSG:5514 (Bessel 1841 to WGS84, position vector)
            // applied in reverse: less the shift, less the scale, times the transposed rotation.
            double arcSecond = Math.PI / 180 / 3600;
            double rx = 4.998 * arcSecond;
            double ry = 1.587 * arcSecond;
            double rz = 5.261 * arcSecond;
            double scale = 1 + 3.56e-6;
            // The shift is taken away first and the scale divided out, and only then is the
            // rotation applied, which reverses the order of the forward transformation.
            double dx = (x - 570.8) / scale;
            double dy = (y - 85.7) / scale;
            double dz = (z - 462.8) / scale;
            double xb = dx + rz * dy - ry * dz;
            double yb = -rz * dx + dy + rx * dz;
            double zb = ry * dx - rx * dy + dz;

            // Geocentric to Bessel 1841 latitude and longitude.
            double a = 6377397.155;
            double e2 = (1 / 299.1528128) * (2 - 1 / 299.1528128);
            double e = Math.Sqrt(e2);
            double p = Math.Sqrt(xb * xb + yb * yb);
            double lon = Math.Atan2(yb, xb);
            double lat = Math.Atan2(zb, p * (1 - e2));
            // A fixed number of ten iterations, without a convergence test. Each pass recomputes
            // the radius and height from the latest latitude.
            for (int i = 0; i < 10; i++)
            {
                double n = a / Math.Sqrt(1 - e2 * Math.Sin(lat) * Math.Sin(lat));
                double h = p / Math.Cos(lat) - n;
                lat = Math.Atan2(zb, p * (1 - e2 * n / (n + h)));
            }

            // The Krovak projection.
            double phiC = 49.5 * Math.PI / 180;
            double lambda0 = (24 + 50.0 / 60) * Math.PI / 180;
            double alphaC = (30 + 17.0 / 60 + 17.30311 / 3600) * Math.PI / 180;
            double phiP = 78.5 * Math.PI / 180;
            double kp = 0.9999;
            // Constants of the Krovak conformal sphere, worked out from the Bessel ellipsoid at
            // the projection centre latitude phiC.
            double coneA = a * Math.Sqrt(1 - e2) / (1 - e2 * Math.Sin(phiC) * Math.Sin(phiC));
            double coneB = Math.Sqrt(1 + e2 * Math.Pow(Math.Cos(phiC), 4) / (1 - e2));
            double gamma0 = Math.Asin(Math.Sin(phiC) / coneB);
            double t0 = Math.Tan(Math.PI / 4 + gamma0 / 2) * Math.Pow((1 + e * Math.Sin(phiC)) / (1 - e * Math.Sin(phiC)), e * coneB / 2)
                / Math.Pow(Math.Tan(Math.PI / 4 + phiC / 2), coneB);
            double coneN = Math.Sin(phiP);
            double r0 = kp * coneA / Math.Tan(phiP);
            // u and v are the latitude and longitude on the conformal sphere. v is measured from
            // lambda0, with its sign reversed.
            double u = 2 * (Math.Atan(t0 * Math.Pow(Math.Tan(lat / 2 + Math.PI / 4), coneB)
                / Math.Pow((1 + e * Math.Sin(lat)) / (1 - e * Math.Sin(lat)), e * coneB / 2)) - Math.PI / 4);
            double v = coneB * (lambda0 - lon);
            // t and d are latitude and longitude turned onto the oblique pole, which is tilted
            // from the sphere's pole by alphaC.
            double t = Math.Asin(Math.Cos(alphaC) * Math.Sin(u) + Math.Sin(alphaC) * Math.Cos(u) * Math.Cos(v));
            double d = Math.Asin(Math.Cos(u) * Math.Sin(v) / Math.Cos(t));
            double theta = coneN * d;
            // r and theta are polar coordinates on the cone. Scaling by kp makes r0 the radius of
            // the standard parallel phiP.
            double r = r0 * Math.Pow(Math.Tan(Math.PI / 4 + phiP / 2), coneN) / Math.Pow(Math.Tan(t / 2 + Math.PI / 4), coneN);
            // Krovak gives southing and westing; East North turns both round.
            return new[] { -r * Math.Sin(theta), -r * Math.Cos(theta) };
        }

        /// <summary>
        /// A real in plain decimal with a dot and no exponent.
        /// </summary>
        private static string Real(double value)
        {
            // Always at least one decimal and at most twelve, with a dot and no exponent. So 5
            // gives "5.0" and -742000 gives "-742000.0", and longer fractions are rounded to
            // twelve places.
            return value.ToString("0.0###########", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A new GUID in the 22 characters of an IFC GlobalId.
        /// </summary>
        private static string NewGlobalId()
        {
            // The 16 GUID bytes become a string of 128 binary digits, 8 for each byte with leading
            // zeros.
            string bits = string.Concat(Guid.NewGuid().ToByteArray().Select(b => Convert.ToString(b, 2).PadLeft(8, '0')));
            var globalId = new StringBuilder();
            // 128 bits split into 2 + 21 × 6, so the first character takes only the top 2 bits and
            // the loop adds 21 more, for 22 in all.
            globalId.Append(globalIdCharacters[Convert.ToInt32(bits.Substring(0, 2), 2)]);
            for (int i = 2; i < bits.Length; i += 6)
            {
                globalId.Append(globalIdCharacters[Convert.ToInt32(bits.Substring(i, 6), 2)]);
            }
            return globalId.ToString();
        }
    }
}
