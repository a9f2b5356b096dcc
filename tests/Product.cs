using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace DorlaBex.Tests
{
    /// <summary>
    /// A product folder of the tests, and runs of the built program for it through stubs/run.
    /// </summary>
    class Product
    {
        public const string Company = "DorlaBexTests";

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
        /// Runs stubs/run with the arguments and returns what it wrote to standard output.
        /// </summary>
        public static string Run(params string[] args)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "run")))
                root = Path.GetDirectoryName(root);

            ProcessStartInfo startInfo = new ProcessStartInfo("sh")
            {
                Arguments = string.Join(" ", new[] { Path.Combine(root, "stubs", "run") }.Concat(args).Select(a => "'" + a + "'")),
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(startInfo))
            {
                System.Threading.Tasks.Task<string> output = process.StandardOutput.ReadToEndAsync();
                bool exited = process.WaitForExit(20000);
                if (!exited)
                    process.Kill();
                Xunit.Assert.True(exited, "The program did not end.");
                return output.Result;
            }
        }

        public string Run(string options)
        {
            return Run(("-prodid=7 -prodname=" + Name + " -company=" + Company + " " + options).Split(' '));
        }
    }
}
