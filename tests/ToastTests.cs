/*
 * Tests the update toast by running the built program through stubs/run for a product named Toast.
 * An update request with UpdateInfo.dat present stashes the arguments and a copy of that file in a
 * DorlaBex folder under local application data, and prints a toast line. A later -ToastActivated
 * run reads that stash back.
 */
using System;
using System.IO;

using Stardock.ApplicationServices;
using Xunit;

namespace DorlaBex.Tests
{
    public class ToastTests
    {
        static readonly string sStash = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DorlaBex");

        readonly Product mProduct = new Product("Toast");
        readonly string mUpdateInfo;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with a recreated product
        /// folder and no stash.
        /// </summary>
        public ToastTests()
        {
            mProduct.DefineUis("Name='Update' Type='Dialog' Url='file:///update.html' Width='200' Height='100'");
            mUpdateInfo = Path.Combine(mProduct.Folder, "UpdateInfo.dat");
            if (Directory.Exists(sStash))
                Directory.Delete(sStash, true);
        }

        [Fact]
        public void UpdateRequestStashesTheUpdateAndShowsTheToastInsteadOfADialog()
        {
            mProduct.Write("UpdateInfo.dat", "info");

            string output = mProduct.Run("-prodver=1.0 -startui=Update?size=1234 -ownerwnd=0 -responsepipe=3");

            Assert.Contains("Toast: Toast update available", output);
            Assert.DoesNotContain("Loading", output);
            // Product.Response reads the four bytes the run wrote to descriptor 3.
            Assert.Equal(Result.Cancelled, Product.Response);
            // The stash keeps the product options and the query value size=1234 without dashes,
            // and leaves out startui and responsepipe.
            Assert.Equal(new[] { "prodid=7", "prodname=Toast", "company=" + Product.Company, "prodver=1.0", "size=1234", "ownerwnd=0" },
                         File.ReadAllLines(Path.Combine(sStash, "ToastArgs.txt")));
            Assert.Equal("info", File.ReadAllText(Path.Combine(sStash, "7_UpdateInfo.dat")));
        }

        [Fact]
        public void UpdateRequestWithoutUpdateInfoShowsNoToast()
        {
            string output = mProduct.Run("-prodver=1.0 -startui=Update?size=1234 -responsepipe=3");

            Assert.DoesNotContain("Toast:", output);
            Assert.Equal(Result.Cancelled, Product.Response);
        }

        [Fact]
        public void ClickedToastPutsUpdateInfoBackAndShowsTheDownloadUpdate()
        {
            mProduct.Write("UpdateInfo.dat", "info");
            mProduct.Run("-prodver=1.0 -startui=Update?size=1234 -ownerwnd=0");
            // With the product's copy deleted, the later check on UpdateInfo.dat can only pass if
            // the toast run restores it from the stash.
            File.Delete(mUpdateInfo);

            // Waiting for "Loading" ends the run as soon as the UI starts loading, instead of
            // waiting for it to close.
            string output = Product.Run(new[] { "-ToastActivated" }, "Loading");

            Assert.Contains("Loading file:///update.html?size=1234#exeupdatedownload", output);
            Assert.Equal("info", File.ReadAllText(mUpdateInfo));
        }

        [Fact]
        public void ClickedToastWithNoUpdateInfoToPutBackShowsThePlainUpdate()
        {
            mProduct.Write("UpdateInfo.dat", "info");
            mProduct.Run("-prodver=1.0 -startui=Update?size=1234 -ownerwnd=0");
            File.Delete(mUpdateInfo);
            File.Delete(Path.Combine(sStash, "7_UpdateInfo.dat"));

            string output = Product.Run(new[] { "-ToastActivated" }, "Loading");

            // The trailing newline pins the fragment to exactly exeupdate, so a line ending in
            // exeupdatedownload would not match.
            Assert.Contains("Loading file:///update.html?size=1234#exeupdate" + Environment.NewLine, output);
        }

        [Fact]
        public void ClickedToastWithNoStashedArgumentsEndsQuietly()
        {
            Assert.Equal("", Product.Run(new[] { "-ToastActivated" }));
        }
    }
}
