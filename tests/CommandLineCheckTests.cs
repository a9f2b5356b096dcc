/*
 * Runs Main with bad command lines and checks the message box each one raises. A WinForms timer on
 * the test thread ticks every 100 ms inside the box's modal loop, finds the open box, reads its
 * text by reflection and closes it so Main can return.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Xunit;

namespace DorlaBex.Tests
{
    public class CommandLineCheckTests
    {
        [Theory]
        [InlineData("-prodid=7 -company=DorlaBexTests -prodver=1.0 -startui=Welcome", "Missing prodName command line argument.")]
        [InlineData("-prodid=seven -prodname=Checks -company=DorlaBexTests -prodver=1.0 -startui=Welcome", "Invalid Command Line options.")]
        [InlineData("-prodid=7 -prodname=Nothing -company=DorlaBexTests -prodver=1.0 -startui=Welcome", "Failed to initialize SdAppServices.")]
        public void BadStartShowsItsMessage(string args, string message)
        {
            string shown = null;
            using (Timer timer = new Timer { Interval = 100 })
            {
                // Mono's MessageBox is a form that keeps its text in this field.
                timer.Tick += (sender, e) =>
                {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.GetType().Name == "MessageBoxForm");
                    if (box != null)
                    {
                        shown = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                        box.Close();
                    }
                };
                timer.Start();
                ProgramRun.InvokeMain(args);
            }

            // shown stays null when no box was found, which fails the comparison.
            Assert.Equal(message, shown);
        }
    }
}
