// Stand-in for Stardock.ApplicationServices, the maker's SDK, which cannot be had. It keeps the
// product's settings in Sas.ini of the product folder; the licence server it stands for always
// refuses to deactivate.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Stardock.ApplicationServices
{
    public enum Result
    {
        Succeeded = 0,
        Success,
        Failure,
        Cancelled,
        Timeout
    }

    public static class Sas
    {
        /// <summary>
        /// The product folder given to Initialize, or null before a successful Initialize.
        /// </summary>
        internal static string Folder;

        static string IniPath => Path.Combine(Folder, "Sas.ini");

        public static Result Initialize(int productId, string productName, string companyName, string version)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), companyName, productName);
            if (!Directory.Exists(folder))
                return Result.Failure;

            Folder = folder;
            return Result.Succeeded;
        }

        public static void SetCacheValue(string key, string value)
        {
            List<string> lines = File.Exists(IniPath) ? File.ReadAllLines(IniPath).ToList() : new List<string>();
            lines.RemoveAll(line => line.StartsWith(key + "="));
            lines.Add(key + "=" + value);
            File.WriteAllLines(IniPath, lines);
        }

        public static string GetSurveyUrl()
        {
            if (!File.Exists(IniPath))
                return null;

            string line = File.ReadAllLines(IniPath).FirstOrDefault(l => l.StartsWith("SurveyUrl="));
            return line?.Substring("SurveyUrl=".Length);
        }

        /// <summary>
        /// The licence server always refuses here.
        /// </summary>
        public static Result DeactivateLocalMachine()
        {
            Console.WriteLine("Deactivation refused by the licence server.");
            return Result.Failure;
        }
    }

    /// <summary>
    /// A file of the initialised product's folder, read whole. Valid tells whether it was there.
    /// </summary>
    public class SASFileStream : MemoryStream
    {
        public SASFileStream(string name)
        {
            string path = Path.Combine(Sas.Folder, name);
            Valid = File.Exists(path);
            if (Valid)
            {
                byte[] data = File.ReadAllBytes(path);
                Write(data, 0, data.Length);
                Position = 0;
            }
        }

        public bool Valid { get; }
    }
}
