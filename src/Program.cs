/*
 * Serves as the entry point: it either resumes an update from an activated toast, or parses
 * command-line switches and then shows UI, hands an update off to a toast, or deactivates the
 * product. Both UI paths initialise Sas first and then call ShowUI, which runs a DorlaBexContext
 * message loop and returns its Result. Command-line UI runs are serialised by a named semaphore
 * per product and startUi, plus a named mutex per product. When -responsepipe is given, the
 * outcome is written as an int to that handle. If -parentpid names a live process, its exit sets
 * sAppExited and ends the message loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Stardock.ApplicationServices;
using System.Runtime.InteropServices;
using Microsoft.Toolkit.Uwp.Notifications;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;

namespace DorlaBex
{
    static class Program
    {
        /// <summary>
        /// Set from the parent's Exited event, which can arrive on another thread; ShowUI checks it
        /// before starting a message loop.
        /// </summary>
        static bool sAppExited = false;

        /// <summary>
        /// Filled in only by command-line parsing; the toast path keeps its values in locals.
        /// </summary>
        public static int productId = 0;
        public static string productName = "";
        public static string companyName = "";
        public static string productVersion = "";

        [STAThread]
        static void Main(string[] args)
        {
            // Is this process started as response of some toast/notification activation?
            bool gotProdIdAsArg = false;
            foreach (string arg in args)
            {
                // A -prodid switch marks an explicit launch, so even a toast-activated process
                // then takes the command-line path.
                if (arg.ToLowerInvariant().StartsWith("-prodid=")) { gotProdIdAsArg = true; break; }
            }


            if (ToastNotificationManagerCompat.WasCurrentProcessToastActivated() && !gotProdIdAsArg)
            {

                // A null result means no saved toast arguments, and the process exits without UI.
                Dictionary<string, string>  argsDict = ToastUpdateNotifier.LoadToastArgs();

                if (argsDict != null)
                {

                    try
                    {
                        // prodid, prodname and company must be present: a missing key or a
                        // non-numeric prodid throws, and the catch below ends the process
                        // silently. prodver and size default to empty.
                        int prodId = int.Parse(argsDict["prodid"]);
                        string prodName = argsDict["prodname"];
                        string comp = argsDict["company"];
                        string prodVer = argsDict.ContainsKey("prodver") ? argsDict["prodver"] : "";
                        string size = argsDict.ContainsKey("size") ? argsDict["size"] : ""; // download size only sent for updates that need downloading.

                        Win32Interop.SetCurrentProcessExplicitAppUserModelID($"Contoso.{prodName}");

                        Result result = Sas.Initialize(prodId, prodName, comp, prodVer);
                        if (result != Result.Succeeded) return;
                        string updateInfoFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + comp + "\\" + prodName;
                        ToastUpdateNotifier.EnsureUpdateInfoPresent(prodId, updateInfoFolder);
                        bool gotUpdateInfo = File.Exists(updateInfoFolder + @"\UpdateInfo.dat");
                        // Example: size 52428800 with UpdateInfo.dat present gives
                        // "Update?size=52428800#exeupdatedownload"; without the file the fragment
                        // is #exeupdate.
                        string startUi = "Update?size=" + size + (gotUpdateInfo ? "#exeupdatedownload" : "#exeupdate");

                        // Get the window to own the UI (if present) from the toast arguments
                        IntPtr ownerWnd = IntPtr.Zero;
                        bool forceTopMostWhenNoOwner = false;
                        if (argsDict.ContainsKey("ownerwnd"))
                        {
                            try
                            {
                                // The owner is hexadecimal text. A zero or no-longer-existing
                                // window forces the UI topmost instead, while unparsable text
                                // leaves both the owner and the flag unset.
                                IntPtr hWnd = new IntPtr(Convert.ToInt64(argsDict["ownerwnd"], 16));
                                if (hWnd != IntPtr.Zero && Win32Interop.IsWindow(hWnd)) ownerWnd = hWnd;
                                else forceTopMostWhenNoOwner = true;
                            }
                            catch { }
                        }
                        // Any exception from here on, including from ShowUI, is swallowed by the
                        // empty catch below.
                        ShowUI(prodId, prodName, comp, startUi, ownerWnd, forceTopMostWhenNoOwner);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                bool hasProductId       = false;
                bool hasProductName     = false;
                bool hasCompany         = false;
                string startUi         = "";
                bool hasStartUi         = false;
                int responsePipe        = 0;
                bool hasResponsePipe    = false;
                int parentProcessId = 0;
                bool hasParentId    = false;
                bool deactivate = false;
                bool showSurvey = false;
                bool hasVer = false;
                bool forceUi = false;  // when true, fallback to show the UI without waiting on other instances
                IntPtr ownerWnd = IntPtr.Zero;

                try
                {
                    // Switch names match case-insensitively but values keep their original case,
                    // so -ProdName=MyApp sets productName to MyApp. A repeated switch overwrites
                    // the earlier value, unknown arguments are ignored, and each Substring offset
                    // equals its prefix length.
                    for (int ndx = 0; ndx < args.Length; ndx++)
                    {
                        string arg = args[ndx];


                        string lowerArg = arg.ToLowerInvariant();

                        if (lowerArg.Equals("-deactivate"))
                        {
                            deactivate = true;
                        }
                        else if (lowerArg.Equals("-survey"))
                        {
                            showSurvey = true;
                        }
                        else if (lowerArg.StartsWith("-prodid="))
                        {
                            productId = Convert.ToInt32(arg.Substring(8));
                            hasProductId = true;
                        }
                        else if (lowerArg.StartsWith("-prodname="))
                        {
                            productName = arg.Substring(10);
                            hasProductName = true;
                        }
                        else if (lowerArg.StartsWith("-prodver="))
                        {
                            productVersion = arg.Substring(9);
                            hasVer = true;
                        }
                        else if (lowerArg.StartsWith("-company="))
                        {
                            companyName = arg.Substring(9);
                            hasCompany = true;
                        }
                        else if (lowerArg.StartsWith("-startui="))
                        {
                            startUi = arg.Substring(9);
                            hasStartUi = true;
                        }
                        else if (lowerArg.StartsWith("-forceui="))
                        {
                            // -forceui sets startUi just like -startui and also skips the
                            // single-instance locking below.
                            startUi = arg.Substring(9);
                            hasStartUi = true;
                            forceUi = true;
                        }
                        else if (lowerArg.StartsWith("-responsepipe="))
                        {
                            // The pipe and parent values are decimal, and the pipe value is later
                            // used directly as a WriteFile handle.
                            responsePipe = Convert.ToInt32(arg.Substring(14));
                            hasResponsePipe = true;
                        }
                        else if (lowerArg.StartsWith("-parentpid="))
                        {
                            parentProcessId = Convert.ToInt32(arg.Substring(11));
                            hasParentId = true;
                        }
                        else if (lowerArg.StartsWith("-ownerwnd="))
                        {
                            // Unlike the toast path, this owner handle is not checked with
                            // IsWindow.
                            ownerWnd = new IntPtr(Convert.ToInt64(arg.Substring(10), 16));
                        }
                    }
                }
                catch (FormatException)
                {
                    // A value that is not a number, or does not fit its type, ends the process
                    // after this message.
                    MessageBox.Show("Invalid Command Line options.");
                    return;
                }
                catch (OverflowException)
                {
                    MessageBox.Show("Invalid Command Line options.");
                    return;
                }

                // Product id, name and company are needed in every mode; startUi and version are
                // needed only outside deactivation and are checked below.
                if (!hasProductId)
                {
                    MessageBox.Show("Missing prodId command line argument.");
                    return;
                }

                if (!hasProductName)
                {
                    MessageBox.Show("Missing prodName command line argument.");
                    return;
                }

                if (!hasCompany)
                {
                    MessageBox.Show("Missing company command line argument.");
                    return;
                }

                Win32Interop.SetCurrentProcessExplicitAppUserModelID($"Contoso.{productName}");

                if (deactivate)
                {
                    // Deactivation ignores the startUi, pipe, parent and owner switches.
                    DeactivateProduct(productId, productName, companyName, productVersion, showSurvey);
                }
                else
                {

                    if (!hasStartUi)
                    {
                        MessageBox.Show("Missing startUi command line argument.");
                        return;
                    }

                    if (!hasVer)
                    {
                        MessageBox.Show("Missing product version command line argument.");
                        return;
                    }

                    // A startUi beginning with Update?size= marks a launch that only hands the
                    // update to a toast and then exits.
                    bool isUpdateDotExeUpdate = startUi.StartsWith("Update?size=");

                    if (isUpdateDotExeUpdate)
                    {
                        try
                        {
                            Result result = Sas.Initialize(productId, productName, companyName, productVersion);
                            // If initialisation fails here, the process exits with no message and
                            // no pipe reply.
                            if (result != Result.Succeeded) return;

                            // The toast notification has to appear attributed to our app, even though
                            // this process was started by update.exe. When the toast is activated,
                            // Windows launches the process that has the explicit app id set.
                            string updateInfoFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + companyName + "\\" + productName;
                            string updateInfoPath = updateInfoFolder + "\\UpdateInfo.dat";

                            // Without UpdateInfo.dat there is nothing to stash for the toast, so
                            // the caller gets Cancelled.
                            if (!File.Exists(updateInfoPath))
                            {
                                // Notify the caller that we have exited, if an execution response pipe was opened
                                if (hasResponsePipe)
                                {
                                    // Send back a CANCELLED response
                                    byte[] responseBuffer = BitConverter.GetBytes((int)Result.Cancelled);
                                    uint bytesWritten = 0;
                                    Win32Interop.WriteFile(new IntPtr(responsePipe), responseBuffer, (uint)responseBuffer.Length, out bytesWritten, IntPtr.Zero);
                                }
                                return;
                            }

                            var notifier = new ToastUpdateNotifier(productId, productName, companyName, productVersion);
                            // The toast-activated path above later calls EnsureUpdateInfoPresent
                            // for this same folder before checking for UpdateInfo.dat.
                            notifier.StashUpdateInfo(updateInfoFolder); // stash it where it can be picked up after the toast is activated

                            notifier.ShowUpdateToast(startUi, ownerWnd);

                            // Notify the caller that we have exited, if an execution response pipe was opened
                            if (hasResponsePipe)
                            {
                                // Send back a CANCELLED response, the update continues from the toast
                                byte[] responseBuffer = BitConverter.GetBytes((int)Result.Cancelled);
                                uint bytesWritten = 0;
                                Win32Interop.WriteFile(new IntPtr(responsePipe), responseBuffer, (uint)responseBuffer.Length, out bytesWritten, IntPtr.Zero);
                            }

                        }
                        catch (TypeInitializationException tie)
                        {
                            // Only TypeInitializationException is reported, using its inner
                            // exception's message; other exceptions propagate out of Main.
                            Exception ie = tie.InnerException;
                            MessageBox.Show(string.Format("{0}. Please reinstall the product or contact support.", ie.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    else
                    { 


                        try
                        {
                            Result result = Sas.Initialize(productId, productName, companyName, productVersion);
                            if (result != Result.Succeeded)
                            {
                                MessageBox.Show("Failed to initialize SdAppServices.");
                                return;
                            }

                            Result exeResult = Result.Succeeded;

                            // Shutdown the UI process if (and when) the parent exits
                            if (hasParentId)
                            {
                                Process parentProcess;
                                try
                                {
                                    // GetProcessById throws when no process has that id, and the
                                    // process then exits without UI or a pipe reply.
                                    parentProcess = Process.GetProcessById(parentProcessId);
                                }
                                catch (Exception)
                                {
                                    // parent pid doesn't exist anymore, bail immediately
                                    return;
                                }

                                try
                                {
                                    // If events cannot be enabled on the parent, the UI still runs
                                    // but is no longer tied to the parent's lifetime.
                                    parentProcess.EnableRaisingEvents = true;
                                    parentProcess.Exited += OnParentProcessExited;
                                }
                                catch (Exception)
                                {
                                }
                            }

                            if (forceUi)
                            {
                                // Fallback path: just show the UI
                                // Note that it never bails out early in this path
                                exeResult = ShowUI(productId, productName, companyName, startUi, ownerWnd, false);
                            }
                            else
                            {
                                bool createdNew = false;
                                // Instances with the same product and startUi share this
                                // semaphore; a different startUi gets a separate one.
                                string semaphoreName = String.Format("Local\\DorlaBex_{0}_{1}", productName, startUi);

                                // Semaphore names have a length limit, so we need to truncate it
                                semaphoreName = semaphoreName.Substring(0, Math.Min(semaphoreName.Length, 256));

                                // The initial count is 0, so waiters block until the first
                                // instance releases it once its UI has ended.
                                using (Semaphore s = new Semaphore(0, 1, semaphoreName, out createdNew))
                                {
                                    // The creator shows the UI and then releases the semaphore.
                                    // Each later instance blocks in WaitOne until that release,
                                    // reports Cancelled, and releases again so the next waiter
                                    // wakes. Once every handle is closed the semaphore is gone,
                                    // and the next launch becomes a creator again.
                                    if (createdNew)
                                    {
                                        // The mutex is per product only, so creators with
                                        // different startUi values still show their UIs one at a
                                        // time.
                                        string globalMutexName = $"Local\\DorlaBexActive_{productName}";

                                        using (Mutex m = new Mutex(false, globalMutexName))
                                        {
                                            // sometimes an app can get killed while holding the mutex,
                                            // if that happpens we get an AbandonedMutexException which can be ignored
                                            // https://msdn.microsoft.com/en-us/library/system.threading.abandonedmutexexception.aspx
                                            try
                                            {
                                                m.WaitOne();
                                            }
                                            catch (AbandonedMutexException)
                                            {
                                            }

                                            exeResult = ShowUI(productId, productName, companyName, startUi, ownerWnd, false);
                                            m.ReleaseMutex();
                                        }
                                        s.Release();
                                    }
                                    else
                                    {
                                        s.WaitOne();

                                        // Waiters never show UI; they report Cancelled whatever
                                        // the creator's outcome.
                                        exeResult = Result.Cancelled;
                                        s.Release();
                                    }
                                }
                            }

                            // Notify the caller that we have exited, if an execution response pipe was opened
                            if (hasResponsePipe)
                            {
                                
                                // The result goes back as the int's four BitConverter bytes, in
                                // machine byte order.
                                Byte[] responseBuffer = BitConverter.GetBytes((int)exeResult);
                                uint bytesWritten = 0;
                                Win32Interop.WriteFile(new IntPtr(responsePipe), responseBuffer, (uint)responseBuffer.Length, out bytesWritten, IntPtr.Zero);
                            }
                        }
                        catch (TypeInitializationException tie)
                        {
                            Exception ie = tie.InnerException;
                            MessageBox.Show(string.Format("{0}. Please reinstall the product or contact support.", ie.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns Succeeded without showing anything if the parent has already exited. Otherwise
        /// Application.Run blocks until the context ends, and the context's Result is returned.
        /// </summary>
        static Result ShowUI(int productId, string productName, string companyName, string startUi, IntPtr ownerWnd, bool forceTopMostWhenNoOwner = false)
        {
            Result exeResult = Result.Succeeded;

            if (!sAppExited)
            {

                DorlaBexContext context = new DorlaBexContext(productId, productName, companyName, ownerWnd);
                context.ForceTopMostWhenNoOwner = forceTopMostWhenNoOwner;
                // startUi becomes the first entry of the context's display chain.
                context.AddUIToDisplayChain(startUi);

                Application.Run(context);

                exeResult = context.Result;
            }

            return exeResult;
        }

        private static void OnParentProcessExited(object sender, EventArgs e)
        {
            sAppExited = true;

            // Ends the running message loop, so the blocked Application.Run in ShowUI returns.
            Application.Exit();
        }

        /// <summary>
        /// Version may be empty because -prodver is optional for deactivation.
        /// DeactivateLocalMachine runs whether or not a survey was opened, but not when
        /// initialisation fails.
        /// </summary>
        static void DeactivateProduct(int productId, string productName, string companyName, string version, bool showSurvey)
        {
            Result result = Sas.Initialize(productId, productName, companyName, version);
            if (result != Result.Succeeded)
            {
                MessageBox.Show("Failed to initialize SdAppServices.");
                return;
            }
            if (showSurvey)
            {
                string url = Stardock.ApplicationServices.Sas.GetSurveyUrl();
                if (!String.IsNullOrEmpty(url))
                {
                    Process p = new Process();
                    p.StartInfo.FileName = "explorer.exe";
                    // The URL is quoted and handed to explorer.exe to open; a null or empty URL
                    // opens nothing.
                    p.StartInfo.Arguments = "\"" + url + "\"";
                    p.Start();
                }
            }


            Stardock.ApplicationServices.Sas.DeactivateLocalMachine();

        }
    }
}
