/*
 * Reads EXIF metadata from image files through Magick.NET's MagickImage. GetExifDataFromImage
 * prints every tag of one file to the console, after checking the extension against a fixed list.
 * ExtractGpsData scans a directory once per extension pattern and turns each file's GPS tags into
 * a tuple, using ConvertGpsCoordinate and ConvertGpsTimestamp for the rational-array tags. Files
 * without an EXIF profile are logged and left out, while files whose profile lacks GPS tags still
 * appear with null fields.
 */
using ImageMagick;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace ifc_photo
{
    internal class ExifExtractor
    {
        // Method to extract EXIF data from an image file
        public void GetExifDataFromImage(string filePath)
        {
            // Lowercasing lets ".JPG" and ".Jpg" pass the extension test below.
            string extension = Path.GetExtension(filePath).ToLower();

            if (extension == ".heic" || extension == ".heif" || extension == ".avif" ||
                 extension == ".jpg" || extension == ".jpeg" || extension == ".png" ||
                 extension == ".gif" || extension == ".tiff")
            {
                using (var image = new MagickImage(filePath))
                {
                    var exifProfile = image.GetExifProfile();

                    if (exifProfile != null)
                    {
                        foreach (var exifValue in exifProfile.Values)
                        {
                            Console.WriteLine($"{exifValue.Tag}: {exifValue}");
                        }
                        return;
                    } else Console.WriteLine("No EXIF data found.");
                }
            }
            else
            {
                Logger.LogMessage("Unsupported file format: " + filePath);
                return;
            }
        }

        public static List<(string FileName, double? Latitude, double? Longitude, double? Altitude,
            DateTime? Timestamp, double? ImageDirection, bool DirectionRef)> ExtractGpsData(string directoryPath)
        {
            var gpsDataList = new List<(string FileName, double? Latitude, double? Longitude, double? Altitude,
                DateTime? Timestamp, double? ImageDirection, bool DirectionRef)>();

            // Supported extensions
            string[] supportedExtensions = new string[]
            {
                "*.jpg", "*.jpeg", "*.heic", "*.heif", "*.avif",
                "*.png", "*.gif", "*.tiff"
            };

            foreach (var extension in supportedExtensions)
            {
                string[] files = Directory.GetFiles(directoryPath, extension);

                foreach (string file in files)
                {
                    string fileName = Path.GetFileName(file);

                    // Any exception from opening or decoding a file is not caught here, so it ends
                    // the whole scan and the list is never returned.
                    using (var image = new MagickImage(file))
                    {
                        var exifProfile = image.GetExifProfile();

                        if (exifProfile != null)
                        {
                            var latitude = exifProfile.GetValue(ExifTag.GPSLatitude);
                            var latitudeRef = exifProfile.GetValue(ExifTag.GPSLatitudeRef);
                            double? latitudeDecimal = ConvertGpsCoordinate(latitude, latitudeRef);

                            var longitude = exifProfile.GetValue(ExifTag.GPSLongitude);
                            var longitudeRef = exifProfile.GetValue(ExifTag.GPSLongitudeRef);
                            double? longitudeDecimal = ConvertGpsCoordinate(longitude, longitudeRef);

                            var altitude = exifProfile.GetValue(ExifTag.GPSAltitude)?.Value.ToDouble();

                            var timestamp = ConvertGpsTimestamp(exifProfile.GetValue(ExifTag.GPSTimestamp));

                            var imageDirectionValue = exifProfile.GetValue(ExifTag.GPSImgDirection);
                            double? imageDirection = imageDirectionValue?.Value.ToDouble();
                            // The flag only records whether a GPSImgDirection tag exists, so it
                            // always equals imageDirection.HasValue.
                            bool hasDirectionRef = imageDirectionValue != null;

                            gpsDataList.Add((fileName, latitudeDecimal, longitudeDecimal, altitude, timestamp, imageDirection, hasDirectionRef));
                        }
                        else
                        {
                            Logger.LogMessage("No EXIF data found: " + file);
                        }
                    }
                }
            }

            return gpsDataList;
        }

        /// <summary>
        /// Returns null when either tag is missing; otherwise the first three rationals are read as
        /// degrees, minutes and seconds. For 52, 30 and 36 with reference "W", the result is 52 +
        /// 30/60 + 36/3600 = 52.51, negated to -52.51. Any reference other than "S" or "W" leaves
        /// the result positive.
        /// </summary>
        private static double? ConvertGpsCoordinate(IExifValue<Rational[]> coordinate, IExifValue<string> reference)
        {
            if (coordinate == null || reference == null) return null;

            var value = coordinate.Value;
            var degrees = value[0].ToDouble();
            var minutes = value[1].ToDouble();
            var seconds = value[2].ToDouble();

            double result = degrees + (minutes / 60.0) + (seconds / 3600.0);

            if (reference.Value == "S" || reference.Value == "W")
            {
                result = -result;
            }
            return result;
        }

        /// <summary>
        /// Keeps only the time of day, truncating each of the first three rationals toward zero, so
        /// 14, 5 and 30.7 give 14:05:30 on DateTime's earliest day, with Kind set to Utc. An
        /// out-of-range value, such as an hour of 24, makes the DateTime constructor throw.
        /// </summary>
        private static DateTime? ConvertGpsTimestamp(IExifValue<Rational[]> timestamp)
        {
            if (timestamp == null) return null;
            var value = timestamp.Value;
            int hours = (int)value[0].ToDouble();
            int minutes = (int)value[1].ToDouble();
            int seconds = (int)value[2].ToDouble();

            return new DateTime(1, 1, 1, hours, minutes, seconds, DateTimeKind.Utc);
        }

    }

}
