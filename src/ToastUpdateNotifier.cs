using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;

using Microsoft.Toolkit.Uwp.Notifications;

namespace DorlaBex
{
    /// <summary>
    /// Shows the update toast. The update info and the toast's arguments are stashed in the user's
    /// local application data, where the process that a clicked toast starts picks them up.
    /// </summary>
    class ToastUpdateNotifier
    {
        static readonly string sStashFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DorlaBex");
        static readonly string sToastArgsPath = Path.Combine(sStashFolder, "ToastArgs.txt");

        readonly int mProductId;
        readonly string mProductName;
        readonly string mCompanyName;
        readonly string mProductVersion;

        public ToastUpdateNotifier(int productId, string productName, string companyName, string productVersion)
        {
            mProductId = productId;
            mProductName = productName;
            mCompanyName = companyName;
            mProductVersion = productVersion;
        }

        static string StashedUpdateInfoPath(int productId)
        {
            return Path.Combine(sStashFolder, productId + "_UpdateInfo.dat");
        }

        public void StashUpdateInfo(string updateInfoFolder)
        {
            Directory.CreateDirectory(sStashFolder);
            File.Copy(Path.Combine(updateInfoFolder, "UpdateInfo.dat"), StashedUpdateInfoPath(mProductId), true);
        }

        /// <summary>
        /// Stashes the arguments of the UI that the toast continues, then shows the toast. startUi
        /// is "Update?size=N".
        /// </summary>
        public void ShowUpdateToast(string startUi, IntPtr ownerWnd)
        {
            string size = HttpUtility.ParseQueryString(startUi.Substring(startUi.IndexOf('?') + 1)).Get("size") ?? "";

            Directory.CreateDirectory(sStashFolder);
            File.WriteAllLines(sToastArgsPath, new string[]
            {
                "prodid=" + mProductId,
                "prodname=" + mProductName,
                "company=" + mCompanyName,
                "prodver=" + mProductVersion,
                "size=" + size,
                "ownerwnd=" + ownerWnd.ToInt64().ToString("X")
            });

            new ToastContentBuilder()
                .AddText(mProductName + " update available")
                .AddText("Click here to continue the update.")
                .Show();
        }

        /// <summary>
        /// The arguments stashed by the last toast, or null when there are none.
        /// </summary>
        public static Dictionary<string, string> LoadToastArgs()
        {
            if (!File.Exists(sToastArgsPath))
                return null;

            return File.ReadAllLines(sToastArgsPath)
                .Where(line => line.Contains('='))
                .ToDictionary(line => line.Substring(0, line.IndexOf('=')), line => line.Substring(line.IndexOf('=') + 1));
        }

        /// <summary>
        /// Puts the stashed UpdateInfo.dat back into updateInfoFolder if it is gone from there.
        /// </summary>
        public static void EnsureUpdateInfoPresent(int productId, string updateInfoFolder)
        {
            string updateInfoPath = Path.Combine(updateInfoFolder, "UpdateInfo.dat");
            if (!File.Exists(updateInfoPath) && File.Exists(StashedUpdateInfoPath(productId)))
            {
                File.Copy(StashedUpdateInfoPath(productId), updateInfoPath);
            }
        }
    }
}
