using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Stardock.ApplicationServices;
using Xunit;

namespace DorlaBex.Tests
{
    /// <summary>
    /// A product folder of the tests, and runs of the built program for it through stubs/run.
    /// </summary>
    class Product
    {
        public const string Company = "DorlaBexTests";

        /// <summary>
        /// The file that a run's file descriptor 3 writes to, for -responsepipe=3.
        /// </summary>
        static readonly string sResponsePath = Path.Combine(Path.GetTempPath(), "DorlaBexResponse.bin");

        public readonly string Name;
        public readonly string Folder;

        public Product(string name)
        {
            Name = name;
            Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Company, name);
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
            Directory.CreateDirectory(Folder);
        }

        public static Result Response => (Result)BitConverter.ToInt32(File.ReadAllBytes(sResponsePath), 0);

        public void Write(string file, string text)
        {
            File.WriteAllText(Path.Combine(Folder, file), text);
        }

        /// <summary>
        /// Writes UiDefinitions.xml with these Ui elements' attributes.
        /// </summary>
        public void DefineUis(params string[] uis)
        {
            Write("UiDefinitions.xml", "<UiDefinitions>" + string.Concat(uis.Select(ui => "<Ui " + ui + " />")) + "</UiDefinitions>");
        }

        /// <summary>
        /// Runs stubs/run with the arguments and returns what it wrote to standard output. The run
        /// must end by itself within 20 seconds, or, with waitFor, is ended once a line holds that.
        /// </summary>
        public static string Run(string[] args, string waitFor = null)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "run")))
                root = Path.GetDirectoryName(root);

            ProcessStartInfo startInfo = new ProcessStartInfo("sh")
            {
                Arguments = "-c 'exec \"$0\" \"$@\" 3>" + sResponsePath + "' " +
                            string.Join(" ", new[] { Path.Combine(root, "stubs", "run") }.Concat(args).Select(a => "'" + a + "'")),
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(startInfo))
            {
                Task<string> read = Task.Run(() =>
                {
                    StringBuilder output = new StringBuilder();
                    for (string line; (line = process.StandardOutput.ReadLine()) != null;)
                    {
                        output.AppendLine(line);
                        if (waitFor != null && line.Contains(waitFor))
                            process.Kill();
                    }
                    return output.ToString();
                });
                bool ended = read.Wait(20000);
                if (!ended)
                    process.Kill();
                Assert.True(ended, "The program did not end.");
                return read.Result;
            }
        }

        public string Run(string options, string waitFor = null)
        {
            return Run(("-prodid=7 -prodname=" + Name + " -company=" + Company + " " + options).Split(' '), waitFor);
        }
    }
}
