/*
 * Runs the app through scripted phone sessions against a local cloud and checks each account
 * screen by what gets printed and by the cloud's stored state. Each test starts a cloud from the
 * seed file, sometimes adds a user or a version entry, and then runs a script with PhoneRun.Run.
 * The output is a transcript in which each "> command" line is followed by the screen printed
 * after it. After cuts that transcript into the piece that follows one command, and the asserts
 * check that piece for view lines, dialogs and toasts. Reading cloud.State afterwards confirms
 * what the phone sent, such as users, tokens and reset requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PelraRio.Tests
{
    // Account screens: register, sign in (e-mail, Google, Facebook), forgot password, profile and logout, about, version check.
    public class AccountTests
    {
        /// <summary>
        /// A user who is not in the seed; AddCarla creates her, so that the seed's own account
        /// stays untouched.
        /// </summary>
        const string Carla = "carla@example.com";

        /// <summary>
        /// Port 0 lets the operating system choose a free port, so tests do not clash; the phone
        /// gets the real address through cloud.Url.
        /// </summary>
        static Task<Cloud.Server> StartCloud() => Cloud.Server.StartAsync("http://127.0.0.1:0", PhoneRun.SeedPath);

        // A user with no homes, so that MainActivity settles on its empty plant chooser.
        static void AddCarla(Cloud.Server cloud) => cloud.State.AddUser(Carla, "Carla", "Bianchi", "secret1");

        /// <summary>
        /// Goes from the first-run screens to the sign-in form and submits Carla's credentials;
        /// every line ends in a newline, so more commands can be appended.
        /// </summary>
        static string SignInCarla => PhoneRun.FirstRun + $"tap buttonSignin\ntype textInputEmail {Carla}\ntype textInputPassword secret1\ntap buttonSignIn\n";

        // The screen printed after the script line, up to the next command.
        static string After(string output, string line, bool last = false)
        {
            // The search includes the trailing newline so that a command cannot match a longer one
            // that starts the same way; last picks the final run of a command that the script
            // repeats.
            var start = last ? output.LastIndexOf("> " + line + "\n", StringComparison.Ordinal) : output.IndexOf("> " + line + "\n", StringComparison.Ordinal);
            Assert.True(start >= 0, "no line " + line);
            // The search starts past the match's own "> " prefix, and with no later command the
            // piece runs to the end. For "> tap a\n== X\n> tap b" and the line "tap a", start is
            // 0, end is 12, and the piece is "> tap a\n== X".
            var end = output.IndexOf("\n> ", start + 2, StringComparison.Ordinal);
            return output.Substring(start, (end < 0 ? output.Length : end) - start);
        }

        [Fact]
        public async Task RegisteringWithEmailCreatesTheAccountAndOpensTheHomes()
        {
            await using var cloud = await StartCloud();
            var output = PhoneRun.Run(PhoneRun.FirstRun + "tap buttonEmail\ntype textInputEmail bob@example.com\ntype textInputPassword pw1\ntype textInputConfirmPassword pw1\ntap buttonCreate", cloud.Url);
            var main = After(output, "tap buttonCreate");
            Assert.Contains("== MainActivity", main);
            Assert.Contains("toast \"Registered as bob@example.com\"", main);
            Assert.Contains("title TextView \"No homes\"", main);
            var bob = cloud.State.FindUser("bob@example.com");
            // The password must be stored in a form that Verify accepts, and the sign-up must have
            // issued a token for the new handle.
            Assert.True(Cloud.State.Verify(bob, "pw1"));
            Assert.Contains(bob.Handle, cloud.State.Tokens.Values);
            Assert.DoesNotContain("CRASH", output);
        }

        [Fact]
        public async Task CreateWaitsForFilledFieldsAndAMatchingConfirmationAndATakenEmailIsRefusedOnItsField()
        {
            await using var cloud = await StartCloud();
            // The fields are filled in this order so that each state of the button shows once:
            // password and confirmation with no e-mail, then all three, then a mismatch, then a
            // match again.
            var output = PhoneRun.Run(PhoneRun.FirstRun + @"tap buttonEmail
type textInputPassword pw1
type textInputConfirmPassword pw1
type textInputEmail anna@example.com
type textInputConfirmPassword pw2
type textInputConfirmPassword pw1
tap buttonCreate", cloud.Url);
            // After takes the first "type textInputConfirmPassword pw1", the one typed before any
            // e-mail.
            Assert.Contains("buttonCreate Button \"Create account\" disabled", After(output, "type textInputConfirmPassword pw1"));
            // The newline right after the label shows that no " disabled" follows it.
            Assert.Contains("buttonCreate Button \"Create account\"\n", After(output, "type textInputEmail anna@example.com"));
            Assert.Contains("buttonCreate Button \"Create account\" disabled", After(output, "type textInputConfirmPassword pw2"));
            var refused = After(output, "tap buttonCreate");
            Assert.Contains("== RegisterEmailActivity", refused);
            Assert.Contains("textInputEmail TextInputLayout \"anna@example.com\" error=\"This e-mail is already registered\"", refused);
            // The seed holds this one account with the password yesly123, and the refused sign-up
            // added nothing.
            Assert.Single(cloud.State.Users);
            Assert.True(Cloud.State.Verify(cloud.State.Users[0], "yesly123"));
        }

        [Fact]
        public async Task SigningInWithEmailAndPasswordOpensTheHomes()
        {
            await using var cloud = await StartCloud();
            AddCarla(cloud);
            var output = PhoneRun.Run(SignInCarla, cloud.Url);
            var main = After(output, "tap buttonSignIn");
            Assert.Contains("== MainActivity", main);
            Assert.Contains("toast \"Signed in as carla@example.com\"", main);
            Assert.Contains("textview_menu_title TextView \"Carla Bianchi\"", main);
            // Carla belongs to no plant, so the header counts none.
            Assert.Contains("header_text2 TextView \"0 homes\"", main);
            Assert.DoesNotContain("CRASH", output);
        }

        [Fact]
        public async Task SignInNeedsBothFieldsAndAWrongPasswordIsShownOnThePasswordField()
        {
            await using var cloud = await StartCloud();
            AddCarla(cloud);
            var output = PhoneRun.Run(PhoneRun.FirstRun + $@"tap buttonSignin
type textInputPassword secret1
type textInputEmail {Carla}
type textInputPassword secret2
tap buttonSignIn
type textInputEmail nobody@example.com
type textInputPassword secret1
tap buttonSignIn", cloud.Url);
            // This matches the first typing of secret1, made before any e-mail was entered.
            Assert.Contains("buttonSignIn Button \"Sign in\" disabled", After(output, "type textInputPassword secret1"));
            var wrong = After(output, "tap buttonSignIn");
            Assert.Contains("== SignInActivity", wrong);
            Assert.Contains("textInputPassword TextInputLayout \"secret2\" error=\"Wrong e-mail or password\"", wrong);
            // An unknown e-mail gives the same message as a wrong password.
            Assert.Contains("textInputPassword TextInputLayout \"secret1\" error=\"Wrong e-mail or password\"", After(output, "tap buttonSignIn", true));
            // "buttonSignin" with a lower-case i is the first-run button that opens the form, so
            // this covers everything after it.
            Assert.DoesNotContain("MainActivity", output.Substring(output.IndexOf("> tap buttonSignin\n", StringComparison.Ordinal)));
            // The seed user and Carla; neither failed attempt created an account.
            Assert.Equal(2, cloud.State.Users.Count);
        }

        [Fact]
        public async Task GoogleRegistersANewAccountAndFacebookSignsInAnExistingOneAfterTheUsersTap()
        {
            await using var cloud = await StartCloud();
            AddCarla(cloud);
            // The environment variable supplies the account that the chooser dialog offers; button
            // 1 picks it and button 0 cancels.
            var google = PhoneRun.Run(PhoneRun.FirstRun + "tap buttonGoogle\ndialog 1", cloud.Url, null,
                new Dictionary<string, string> { ["YESLY_GOOGLE_ACCOUNT"] = "gina@example.com Gina Verdi" });
            Assert.Contains("buttons: [0] Cancel [1] Gina Verdi (gina@example.com)", After(google, "tap buttonGoogle"));
            Assert.Contains("toast \"Registered as gina@example.com\"", After(google, "dialog 1", true));
            Assert.Equal("Verdi", cloud.State.FindUser("gina@example.com").LastName);

            var facebook = PhoneRun.Run(PhoneRun.FirstRun + "tap buttonSignin\ntap buttonFacebook\ndialog 0\ntap buttonFacebook\ndialog 1", cloud.Url, null,
                new Dictionary<string, string> { ["YESLY_FACEBOOK_ACCOUNT"] = Carla + " Carla Bianchi" });
            var cancelled = After(facebook, "dialog 0");
            Assert.Contains("== SignInActivity", cancelled);
            Assert.Contains("toast \"Sign in cancelled\"", cancelled);
            var main = After(facebook, "dialog 1", true);
            Assert.Contains("== MainActivity", main);
            Assert.Contains("toast \"Signed in as carla@example.com\"", main);
            // The seed user, Carla and Gina: Facebook matched Carla's e-mail instead of adding her
            // again.
            Assert.Equal(3, cloud.State.Users.Count);
            Assert.DoesNotContain("CRASH", google + facebook);
        }

        [Fact]
        public async Task ForgotPasswordSendsTheResetRequestAndOffersOkAndRetry()
        {
            await using var cloud = await StartCloud();
            // This form's field id is textinputEmail with a lower-case i, unlike the other
            // screens.
            var output = PhoneRun.Run(PhoneRun.FirstRun + "tap buttonSignin\ntap buttonForgotPassword\ntype textinputEmail anna@example.com\ntap buttonSend\ntap buttonRetry\ntap buttonSend\ntap buttonOk", cloud.Url);
            Assert.Contains("buttonSend Button \"Send\" disabled", After(output, "tap buttonForgotPassword"));
            Assert.Contains("buttonSend Button \"Send\"\n", After(output, "type textinputEmail anna@example.com"));
            Assert.Contains("emailSentOverlay LinearLayout\n  buttonOk Button \"OK\"\n  buttonRetry Button \"Send again\"", After(output, "tap buttonSend"));
            Assert.Contains("emailSentOverlay LinearLayout gone", After(output, "tap buttonRetry"));
            Assert.Contains("== SignInActivity", After(output, "tap buttonOk"));
            // Send is tapped twice, once before and once after Retry, and each tap stores one
            // request.
            Assert.Equal(2, cloud.State.ResetRequests.Count);
            Assert.All(cloud.State.ResetRequests, r => Assert.True((bool)r["known"] && (string)r["username"] == "anna@example.com"));
        }

        [Fact]
        public async Task ProfileShowsTheUserAboutTheVersionAndTheDialogsOkLogsOut()
        {
            await using var cloud = await StartCloud();
            AddCarla(cloud);
            // The same data folder is handed to both runs, so the second run starts from whatever
            // the first one saved.
            var data = PhoneRun.NewDataFolder();
            var output = PhoneRun.Run(SignInCarla + "menu menuAbout\nmenu menuProfile\ntap profileLayout\ndialog 1\ntap profileLayout\ndialog 0", cloud.Url, data);
            Assert.Contains("appversion TextView \"1.0 (build: 1)\"", After(output, "menu menuAbout"));
            var profile = After(output, "menu menuProfile");
            Assert.Contains("text TextView \"Carla Bianchi\"", profile);
            Assert.Contains("text TextView \"carla@example.com\"", profile);
            // Button 1 cancels and keeps MainActivity; button 0 signs out and goes to
            // RegisterActivity, as the next two asserts check.
            Assert.Contains("buttons: [0] Sign out [1] Cancel", After(output, "tap profileLayout"));
            Assert.Contains("== MainActivity", After(output, "dialog 1", true));
            Assert.Contains("== RegisterActivity", After(output, "dialog 0"));
            Assert.DoesNotContain("CRASH", output);

            // the phone stays signed out when it starts again
            Assert.StartsWith("== RegisterActivity", PhoneRun.Run("", cloud.Url, data));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task ANewerBuildInTheCloudOpensTheVersionCheckOnceWithContinueUnlessBlocking(bool blocking)
        {
            await using var cloud = await StartCloud();
            // The app's build is 1, as the about screen shows, so build 2 counts as newer.
            cloud.State.Versions.Add(new JObject { ["application"] = "YESLY/Android", ["build"] = 2, ["isBlocking"] = blocking });
            AddCarla(cloud);
            // Update is tapped first and leaves the check on screen; then Continue is tapped,
            // which does nothing when blocking because the button is invisible.
            var output = PhoneRun.Run("tap ok_btn\ntap secondary_btn\n" + (blocking ? "" : SignInCarla), cloud.Url);
            Assert.StartsWith("== VersionCheckActivity", output);
            Assert.Contains("ok_btn Button \"Update\"", output);
            Assert.Contains("== VersionCheckActivity", After(output, "tap ok_btn"));
            var after = After(output, "tap secondary_btn");
            if (blocking)
            {
                Assert.Contains("secondary_btn Button \"Continue\" invisible", output);
                // Act prints this line when the tap has no effect, here on the invisible Continue.
                Assert.Contains("! nothing happened\n== VersionCheckActivity", after);
            }
            else
            {
                Assert.Contains("== PrivacyActivity", after);
                // once per start of the app: not again when signing in brings MainActivity back
                Assert.Contains("== MainActivity", After(output, "tap buttonSignIn"));
            }
            Assert.DoesNotContain("CRASH", output);
        }

        [Fact]
        public void AFailedVersionCheckLetsTheAppStart()
        {
            // No cloud is started in this test, yet startup must still reach the privacy screen
            // without a crash.
            var output = PhoneRun.Run("");
            Assert.StartsWith("== PrivacyActivity", output);
            Assert.DoesNotContain("CRASH", output);
        }

        [Fact]
        public async Task ASignedInPhoneGetsItsClientCertificateFromTheCloudForMqtt()
        {
            await using var cloud = await StartCloud();
            var plant = cloud.State.Plants[0];
            ((JArray)plant.Data["devices"]).Add(new JObject { ["Handle"] = "7e0d2f4a-5b1c-4c3d-9e8f-0a1b2c3d4e5f", ["PlantHandle"] = plant.Handle, ["Tag"] = "GATEWAY", ["Name"] = "Gateway" });
            var data = PhoneRun.NewDataFolder();
            var output = PhoneRun.Run(PhoneRun.SignIn + "item list 0\nwait 3000", cloud.Url, data);
            Assert.Contains("header_text1 TextView \"Home\"", After(output, "item list 0"));
            Assert.DoesNotContain("CRASH", output);
            using var db = new SQLite.SQLiteConnection(Path.Combine(data, "files/finder.db"));
            // The certificate is stored as base64 PKCS#12 text in the configuration table of the
            // app's database.
            var pfx = db.ExecuteScalar<string>("SELECT user_pfx FROM configuration");
            var certificate = X509CertificateLoader.LoadPkcs12(Convert.FromBase64String(pfx), null);
            // The issuer must be the cloud's own CA, which means State.Issue made this
            // certificate.
            Assert.Equal(cloud.State.Ca.Subject, certificate.Issuer);
            Assert.Contains(cloud.State.FindUser("anna@example.com").Handle, certificate.Subject);
            Assert.True(certificate.HasPrivateKey);
        }
    }
}
