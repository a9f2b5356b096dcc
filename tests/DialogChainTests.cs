/*
 * Drives the display chain end to end for one test product whose UiDefinitions.xml defines dialog,
 * popup, frame and sign-in UIs. Each test starts the program through ProgramRun, often with a
 * callback that inspects or closes the shown form. It then checks placement, border, taskbar
 * entry, the chain's final Result, or what a sign-in page wrote to Sas.ini.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using Stardock.ApplicationServices;
using Xunit;

namespace DorlaBex.Tests
{
    public class DialogChainTests
    {
        readonly Product mProduct = new Product("Chain");

        public DialogChainTests()
        {
            // Entries without a Type, such as Live, become dialogs because UiDefinition.Load
            // defaults a missing Type to Dialog.
            mProduct.DefineUis(
                "Name='Welcome' Type='Dialog' Url='file:///welcome.html' Width='200' Height='100'",
                "Name='Tip' Type='Popup' Url='file:///tip.html' Width='150' Height='60' TimeoutSeconds='1'",
                "Name='Tour' Type='Frame' Url='file:///tour.html' Width='200' Height='100' TitleBarHeight='30'",
                "Name='Live' Url='https://login.live.com/oauth20_desktop.srf?code=abc' Width='200' Height='100'",
                "Name='LiveDenied' Url='https://login.live.com/oauth20_desktop.srf?error=denied' Width='200' Height='100'",
                "Name='Google' Url='https://accounts.google.com/o/oauth2/approval' Width='200' Height='100'");
        }

        [Theory]
        [InlineData("-startui=Welcome")]
        [InlineData("-forceui=Welcome")]
        public void DialogShowsCentredOnTheScreenAndReportsCancelledWhenTheUserClosesIt(string startUi)
        {
            Point location = Point.Empty;
            Result result = ProgramRun.Main(mProduct, startUi, form =>
            {
                location = form.Location;
                form.Close();
            });

            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            // The dialog is expected to be centred with integer halves: for a 1920x1040 area at
            // the origin that gives (860, 470).
            Assert.Equal(new Point(area.Left + (area.Width - 200) / 2, area.Top + (area.Height - 100) / 2), location);
            Assert.Equal(Result.Cancelled, result);
        }

        [Fact]
        public void PopupShowsAtTheBottomRightAndClosesItselfWithTimeout()
        {
            Point location = Point.Empty;
            Result result = ProgramRun.Main(mProduct, "-startui=Tip", form => location = form.Location);

            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            // The popup is expected to sit 15 pixels in from the right and bottom edges: a
            // 1920x1040 area gives (1755, 965).
            Assert.Equal(new Point(area.Right - 150 - 15, area.Bottom - 60 - 15), location);
            // The callback never closes the popup, so only its TimeoutSeconds of 1 can end the
            // chain, and that close reports Timeout.
            Assert.Equal(Result.Timeout, result);
        }

        [Fact]
        public void FrameShowsBorderlessAndHandsItsInnermostWindowToTheSubclass()
        {
            FormBorderStyle border = FormBorderStyle.Sizable;
            NativeWindow subclass = null;
            ProgramRun.Main(mProduct, "-startui=Tour", form =>
            {
                border = form.FormBorderStyle;
                // The wait uses a WinForms timer so the message loop keeps running, which lets the
                // page's load events, posted to the UI thread, be handled before the field is
                // read.
                System.Windows.Forms.Timer wait = new System.Windows.Forms.Timer { Interval = 1000 };
                wait.Tick += (sender, e) =>
                {
                    wait.Dispose();
                    // This reads a private field by name, so renaming mBrowserSubClass breaks the
                    // test.
                    subclass = (NativeWindow)typeof(FrameForm).GetField("mBrowserSubClass", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                    form.Close();
                };
                wait.Start();
            });

            Assert.Equal(FormBorderStyle.None, border);
            // A NativeWindow's Handle stays zero until a handle is assigned, so a non-zero value
            // means the subclass was attached.
            Assert.NotEqual(System.IntPtr.Zero, subclass.Handle);
        }

        [Fact]
        public void DialogWithAnOwnerIsCentredOnItWithoutATaskbarEntry()
        {
            // The owner is borderless, so its window rectangle is exactly 300,250 with size
            // 200x100. A 200x100 dialog centred on it has centre (400, 300) minus (100, 50), which
            // is the same top-left.
            using (Form owner = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Location = new Point(300, 250), Size = new Size(200, 100) })
            {
                owner.Show();
                Application.DoEvents();
                Point location = Point.Empty;
                bool inTaskbar = true;

                // The handle is passed in hex, the same "X" format ToastUpdateNotifier stashes for
                // ownerwnd.
                ProgramRun.Main(mProduct, "-startui=Welcome -ownerwnd=" + owner.Handle.ToString("X"), form =>
                {
                    location = form.Location;
                    inTaskbar = form.ShowInTaskbar;
                    form.Close();
                });

                Assert.Equal(new Point(300, 250), location);
                Assert.False(inTaskbar);
            }
        }

        [Fact]
        public void UiEndsWhenTheParentProcessExits()
        {
            // There is no assertion: the test passes only if Run returns once the one-second sleep
            // process has exited.
            using (Process parent = Process.Start("sleep", "1"))
            {
                mProduct.Run("-prodver=1.0 -startui=Welcome -parentpid=" + parent.Id);
            }
        }

        [Fact]
        public void SecondRequestForTheSameUiWaitsForTheFirstThenReportsCancelled()
        {
            Result second = Result.Succeeded;
            // A background thread keeps a stuck second run from holding the test process open.
            Thread waiter = new Thread(() => second = ProgramRun.Main(mProduct, "-startui=Welcome")) { IsBackground = true };
            bool waited = false;

            ProgramRun.Main(mProduct, "-startui=Welcome", form =>
            {
                waiter.Start();
                // A false Join means the second run was still blocked while the first form was
                // open.
                waited = !waiter.Join(1000);
                form.Close();
            });

            Assert.True(waited);
            Assert.True(waiter.Join(5000));
            Assert.Equal(Result.Cancelled, second);
        }

        [Theory]
        [InlineData("Live", "LiveCode=abc", Result.Success)]
        [InlineData("LiveDenied", "LiveCode=", Result.Failure)]
        [InlineData("Google", "GoogleCode=", Result.Failure)]
        public void SignInPageStoresItsCodeAndClosesTheDialog(string ui, string stored, Result expected)
        {
            // Live's Url carries code=abc, so abc is expected to be stored with Success. An error
            // or a missing code is expected to leave the value empty with Failure.
            Assert.Equal(expected, ProgramRun.Main(mProduct, "-startui=" + ui));
            Assert.Contains(stored, File.ReadAllLines(Path.Combine(mProduct.Folder, "Sas.ini")));
        }

        [Fact]
        public void PageScriptAddsAUiToTheChainAndClosesItsFormWithAResult()
        {
            int shown = 0;
            Result result = ProgramRun.Main(mProduct, "-startui=Welcome", form =>
            {
                SASScriptObject script = (SASScriptObject)form.Controls.OfType<WebBrowser>().Single().ObjectForScripting;
                // The first form enqueues Welcome again and closes with Failure, and the context
                // then shows that second Welcome. The context keeps only the last closed form's
                // result, so the chain ends with Success.
                if (shown++ == 0)
                {
                    script.ShowUI("Welcome");
                    script.Close((int)Result.Failure);
                }
                else
                {
                    script.Close((int)Result.Success);
                }
            });

            Assert.Equal(2, shown);
            Assert.Equal(Result.Success, result);
        }

        [Fact]
        public void UnknownUiEndsTheChainWithFailure()
        {
            // Load returns null for an unknown name, so the context records Failure, finds the
            // chain empty and exits.
            Assert.Equal(Result.Failure, ProgramRun.Main(mProduct, "-startui=Nope"));
        }

        [Fact]
        public void CleanDialogPointKeepsTheDialogInsideTheWorkingArea()
        {
            Rectangle area = Screen.PrimaryScreen.WorkingArea;

            // A centre at the area's top-left gives a raw top-left of (-100, -50) relative to it,
            // which is clamped to the area's Left and Top.
            Assert.Equal(area.Location, SASForm.GetCleanDialogPoint(200, 100, area.Location));
            // A centre at (Right-1, Bottom-1) gives x = Right-101, which is clamped to Right-200,
            // and y likewise to Bottom-100. This assumes the working area is at least 200x100.
            Assert.Equal(new Point(area.Right - 200, area.Bottom - 100), SASForm.GetCleanDialogPoint(200, 100, new Point(area.Right - 1, area.Bottom - 1)));
        }
    }
}
