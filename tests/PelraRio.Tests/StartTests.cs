/*
 * xUnit tests that feed a newline-separated script of inputs to PhoneRun.Run and check the text
 * transcript it returns for screen headers, echoed commands and dialogs. One walks a first launch
 * to registration; the other presses back twice.
 */
using Xunit;

namespace PelraRio.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstRunLeadsThroughPrivacyPermissionsAndTutorialToRegistration()
        {
            var output = PhoneRun.Run(@"tap button_accept
tap buttonRequestBluetooth
tap buttonRequestLocation
dialog 1
tap buttonRequestBluetooth
tap layoutSuccess
tap buttonNext
tap buttonNext
tap buttonNext");
            Assert.StartsWith("== PrivacyActivity", output);
            // Bluetooth waits for the location permission
            Assert.Contains("> tap buttonRequestBluetooth\n! nothing happened", output);
            Assert.Contains("buttons: [0] Deny [1] Allow", output);
            Assert.Contains("> tap layoutSuccess\n== TutorialActivity", output);
            Assert.Contains("> tap buttonNext\n== RegisterActivity", output);
            Assert.DoesNotContain("CRASH", output);
        }

        [Fact]
        public void BackingOutOfThePrivacyScreenTwiceEndsTheApp()
        {
            var output = PhoneRun.Run("back\nback");
            // The first back keeps the privacy screen and shows a toast whose text is not checked;
            // only the second back ends the app.
            Assert.Contains("> back\n== PrivacyActivity", output);
            Assert.Contains("toast \"", output);
            Assert.EndsWith("the app has ended\n", output);
        }
    }
}
