/*
 * Runs the program's Main by reflection inside the test process and checks how it ended. Main
 * hooks thread exceptions into a list, opens a temporary file for writing and passes its handle
 * number as the response pipe, then starts a Windows Forms timer that polls the open forms while
 * the program's message loop runs. After Main returns, the handler is removed, the timeout and
 * error checks run, and the file's four bytes are read back as a Result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Stardock.ApplicationServices;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DorlaBex.Tests
{
    /// <summary>
    /// Runs Program.Main in this process, on this thread, with a response pipe, and hands each UI
    /// form to the test once it shows. A message loop still running after 15 seconds is ended and
    /// fails the run, as does an exception on the message loop.
    /// </summary>
    static class ProgramRun
    {
        public static Result Main(Product product, string options, Action<SASForm> onShown = null)
        {
            Environment.SetEnvironmentVariable("MONO_BROWSER_ENGINE", "webkit");
            List<Exception> errors = new List<Exception>();
            System.Threading.ThreadExceptionEventHandler onError = (sender, e) => errors.Add(e.Exception);
            Application.ThreadException += onError;

            // GetTempFileName creates the file, so FileMode.Open below succeeds; the file is read
            // only after the using block has closed the stream.
            string pipePath = Path.GetTempFileName();
            HashSet<Form> seen = new HashSet<Form>();
            DateTime deadline = DateTime.Now.AddSeconds(15);
            bool timedOut = false;
            using (Timer timer = new Timer { Interval = 100 })
            using (FileStream pipe = new FileStream(pipePath, FileMode.Open, FileAccess.Write))
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (SASForm form in Application.OpenForms.OfType<SASForm>().ToList())
                    {
                        // HashSet.Add returns false for a form already seen, so each form reaches
                        // onShown once, on the first tick it is visible; ticks come about every
                        // 100 ms, and only while a message loop pumps on this thread.
                        if (form.Visible && seen.Add(form))
                        {
                            onShown?.Invoke(form);
                        }
                    }
                    if (DateTime.Now > deadline)
                    {
                        timedOut = true;
                        Application.ExitThread();
                    }
                };
                timer.Start();

                string args = "-prodid=7 -prodname=" + product.Name + " -company=" + Product.Company +
                              " -prodver=1.0 -responsepipe=" + pipe.SafeFileHandle.DangerousGetHandle() + " " + options;
                InvokeMain(args);
            }
            Application.ThreadException -= onError;

            Assert.False(timedOut, "The UI did not end by itself.");
            Assert.Empty(errors);
            byte[] response = File.ReadAllBytes(pipePath);
            Assert.Equal(4, response.Length);
            return (Result)BitConverter.ToInt32(response, 0);
        }

        public static void InvokeMain(string args)
        {
            // Each space-separated word of args becomes one element of Main's string array.
            typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args.Split(' ') });
        }
    }
}
