using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ifc_photo
{
    static class Logger
    {
        private static readonly String path = "C:/TEMP/ifc_photo_log.txt";

        public static void LogMessage(string message)
        {
            // DateTime.Now is local time formatted with the current culture, so timestamps depend
            // on the machine's settings.
            AppendLogWithLimit(path, $"{DateTime.Now}: {message}");
        }

        public static void LogMessage(string variable, string value)
        {
            AppendLogWithLimit(path, $"{DateTime.Now}: {variable}: {value}");
        }

        public static void LogMessage(string message, int number)
        {
            AppendLogWithLimit(path, $"{DateTime.Now}: {message}: {number}");
        }

        public static void LogMessage(string message, int? number)
        {
            // A null number interpolates as empty, leaving the line ending in ": ".
            AppendLogWithLimit(path, $"{DateTime.Now}: {message}: {number}");
        }

        public static void LogMessage(string message, double number)
        {
            AppendLogWithLimit(path, $"{DateTime.Now}: {message}: {number}");
        }

        public static void LogMessage(string message, double? number)
        {
            AppendLogWithLimit(path, $"{DateTime.Now}: {message}: {number}");
        }

        public static void LogMessage(string message, string[] stringArray)
        {
            // The header and each element are separate appends, each rereading and rewriting the
            // file, and the elements carry no timestamp. A null array throws after the header is
            // written.
            AppendLogWithLimit(path, $"{DateTime.Now}: {message}: String array:");
            foreach (var str in stringArray)
            {
                AppendLogWithLimit(path, $"{str}");
            }
        }

        // Method to log a boolean value
        public static void LogMessage(string message, bool boolValue)
        {
            AppendLogWithLimit(path, $"{DateTime.Now}: {message}: Boolean value: {boolValue}");
        }

        // Method to log a List with a mixed bag of items
        public static void LogMessage(string message, List<object> items)
        {
            AppendLogWithLimit(path, $"{DateTime.Now}: {message}");

            foreach (var item in items)
            {
                // Items from ParseDataLineAttributes are string or string[]. A null item matches
                // no type pattern and falls to default, writing "Unsupported type: " with nothing
                // after it.
                switch (item)
                {
                    case string[][] jaggedStrings:
                        AppendLogWithLimit(path, "Array of string arrays:");
                        foreach (var strArray in jaggedStrings)
                        {
                            AppendLogWithLimit(path, "String array:");
                            foreach (var str in strArray)
                            {
                                AppendLogWithLimit(path, str);
                            }
                        }
                        break;
                    case string[] stringArray:
                        AppendLogWithLimit(path, "String array:");
                        foreach (var str in stringArray)
                        {
                            AppendLogWithLimit(path, str);
                        }
                        break;
                    case string singleString:
                        AppendLogWithLimit(path, "String: " + singleString);
                        break;
                    case int integer:
                        AppendLogWithLimit(path, $"Integer: {integer}");
                        break;
                    case double dbl:
                        AppendLogWithLimit(path, $"Double: {dbl}");
                        break;
                    default:
                        AppendLogWithLimit(path, $"Unsupported type: {item}");
                        break;
                }
            }
        }

        /// <summary>
        /// Appends a new message to the log file, maintaining a specified limit on the total number of lines.
        /// If the log exceeds the limit, it removes the oldest entries to make space for the new message.
        /// This method automatically handles scenarios where the log file does not exist by creating it.
        /// </summary>
        /// <param name="path">The full path to the log file where messages will be appended.</param>
        /// <param name="messageString">The message to append to the log file. A null message is written as an empty line.</param>
        /// <remarks>
        /// This method ensures the log file does not grow indefinitely, which is crucial for maintaining performance and manageability,
        /// especially in long-running applications. It is recommended to regularly monitor and adjust the 'maxNumberOfLogLines' value
        /// based on the application's logging needs and the environment's performance characteristics.
        /// </remarks>
        public static void AppendLogWithLimit(string path, string messageString)
        {
            // Define the maximum number of lines allowed in the log.
            int maxNumberOfLogLines = 5000;

            // Ensure the directory exists; if not, create it.
            var directoryPath = Path.GetDirectoryName(path);
            // A bare file name gives an empty directory, so no folder is created and the file
            // lands in the working directory.
            if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            // Read existing lines from the log file, if it exists.
            List<string> lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();

            // Append the new message to the end of the log.
            lines.Add(messageString??"");

            // If the log exceeds the maximum allowed lines, remove the oldest entries.
            if (lines.Count > maxNumberOfLogLines)
            {
                // When a new line pushes the count to 5001, one line is skipped, keeping the
                // newest 5000. A message containing line breaks counts as several lines once read
                // back. Every call reads and rewrites the whole file, so each append costs time in
                // proportion to the file's size.
                lines = lines.Skip(lines.Count - maxNumberOfLogLines).Take(maxNumberOfLogLines).ToList();
            }

            // Write back the updated log with new entry, ensuring the file does not grow in size,
            // potentially causing pfrormance issues.
            File.WriteAllLines(path, lines);
        }

    }
}
