// Stand-in for the Microsoft.Toolkit.Uwp.Notifications package, which cannot restore nor run under
// Mono. A clicked toast starts the program with -ToastActivated, and Show() writes the toast's text
// to standard output instead of showing it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Toolkit.Uwp.Notifications
{
    public static class ToastNotificationManagerCompat
    {
        public static bool WasCurrentProcessToastActivated()
        {
            return Environment.GetCommandLineArgs().Contains("-ToastActivated");
        }
    }

    public class ToastContentBuilder
    {
        readonly List<string> mTexts = new List<string>();

        public ToastContentBuilder AddText(string text)
        {
            mTexts.Add(text);
            return this;
        }

        public void Show()
        {
            Console.WriteLine("Toast: " + string.Join(" | ", mTexts));
        }
    }
}
