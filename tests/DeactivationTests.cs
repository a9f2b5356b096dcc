/*
 * Runs a product whose Sas.ini holds a survey url with -deactivate -survey, and checks the output
 * for the url handed to explorer.exe and for the stub's refusal.
 */
using Xunit;

namespace DorlaBex.Tests
{
    public class DeactivationTests
    {
        [Fact]
        public void DeactivateWithSurveyOpensTheSurveyUrlThroughTheShell()
        {
            Product product = new Product("Deactivation");
            product.Write("Sas.ini", "SurveyUrl=https://example.com/survey\n");

            string output = product.Run("-deactivate -survey");

            Assert.Contains("explorer.exe opens https://example.com/survey", output);
            Assert.Contains("Deactivation refused by the licence server.", output);
        }
    }
}
