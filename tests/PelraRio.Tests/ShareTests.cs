/*
 * Plays sharing between phones against one local cloud whose seed gains a recipient, a technician
 * and a third client key slot. Some tests put ready-made shares straight into cloud.State before
 * the phone signs in, using the app's own encoder so the cloud can check the PIN. Each phone run
 * is a script of taps and typing that starts from sign-in. Assertions read the printed screens and
 * then the cloud's stored shares and plant members. Screen cuts out what followed the last run of
 * a command, and Day formats dates as the app shows them.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GarlaVia;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PelraRio.Tests
{
    // Sharing a plant between two phones (anna shares, bruno receives) and the technicians' access, against one cloud.
    public class ShareTests
    {
        /// <summary>
        /// Handle of the seed's first plant. Shares built by Share point at it, and the first test
        /// checks that the app sends the same handle.
        /// </summary>
        const string Plant = "ec2f9777-04db-47a8-a951-8cc20de2fb7d";
        // A step that waits on the cloud is followed by a wait, so that the screen after it has settled.
        const string Settle = "wait 1000\n";
        /// <summary>
        /// Opens the first home, then its settings, then the fourth settings entry (the shares
        /// list), waiting for the cloud's reply.
        /// </summary>
        const string ShareList = "item list 0\ntap toolbar_action_settings\nitem list 3\n" + Settle;

        /// <summary>
        /// Starts from a first-run script and ends with a wait, because sign-in waits on the cloud.
        /// </summary>
        static string SignIn(string email, string password) => PhoneRun.FirstRun + $"tap buttonSignin\ntype textInputEmail {email}\ntype textInputPassword {password}\ntap buttonSignIn\n" + Settle;

        // The example seed plus bruno (no plant yet) and tom, a technician of anna's plant with access forever.
        static async Task<Cloud.Server> StartCloud()
        {
            // Users are added to the seed before it is written, so the cloud knows them from the
            // start. The technician's plant membership has no dates, only the "forever" policy.
            var seed = JObject.Parse(File.ReadAllText(PhoneRun.SeedPath));
            ((JArray)seed["users"]).Add(JObject.FromObject(new { email = "bruno@example.com", password = "bruno123", givenName = "Bruno", lastName = "Bianchi" }));
            ((JArray)seed["users"]).Add(JObject.FromObject(new { email = "tom@example.com", password = "tom123", givenName = "Tom", lastName = "Verdi" }));
            ((JArray)seed["plants"][0]["users"]).Add(JObject.FromObject(new { email = "tom@example.com", role = "TECH", accessPolicy = "forever" }));
            // a third client key slot, so that tom and bruno each hold one beside anna
            var keys = (JArray)seed["plants"][0]["data"]["keys"];
            // Copies an existing slave key so the new slot has the same shape. Only its Handle,
            // set to a new GUID, and its Index, 2, differ. The accept test expects the recipient
            // to get index 2.
            var key = (JObject)keys.First(k => (string)k["Type"] == "AES128/SLAVE").DeepClone();
            (key["Handle"], key["Index"]) = (Guid.NewGuid().ToString(), 2);
            keys.Add(key);
            // The edited seed goes to a fresh folder so the server never reads the shared example
            // file.
            var path = Path.Combine(PhoneRun.NewDataFolder(), "seed.json");
            File.WriteAllText(path, seed.ToString());
            return await Cloud.Server.StartAsync("http://127.0.0.1:0", path);
        }

        // A share from anna to bruno as the app sends it: the plant data encrypted with the PIN by the app's own encoder.
        static Cloud.Share Share(string pin, string status = "PENDING", int daysAgo = 0)
        {
            // A null PIN is encoded with "00000", which the no-PIN test also opens with. The salt
            // is 16 random bytes from a new GUID, and the encoder's Salt and Data become the
            // share's PinSalt and PinHash.
            var encoded = new ApiPlantSharedV1();
            encoded.EncodeData("{\"Keys\":[]}", pin ?? "00000", Guid.NewGuid().ToByteArray());
            // The sent date, and the accepted or rejected date that matches the status, lie
            // daysAgo days back in UTC, so the list can show a distinct day for each share.
            return new Cloud.Share
            {
                PlantHandle = Plant, SenderEmail = "anna@example.com", RecipientEmail = "bruno@example.com", RecipientGivenName = "Bruno", RecipientLastName = "Bianchi",
                HasPin = pin != null, PinSalt = encoded.Salt, PinHash = encoded.Data, Status = status, SharedOn = DateTime.UtcNow.AddDays(-daysAgo),
                AcceptedOn = status == "ACCEPTED" ? DateTime.UtcNow.AddDays(-daysAgo) : null, RejectedOn = status == "REJECTED" ? DateTime.UtcNow.AddDays(-daysAgo) : null,
            };
        }

        // The screen printed after the last run of the command.
        static string Screen(string output, string command)
        {
            // The screen starts just after the last "> command\n" marker, which is command.Length
            // + 3 characters long.
            var screen = output.Substring(output.LastIndexOf("> " + command + "\n") + command.Length + 3);
            // Appending "> " guarantees a match, so the last screen of a run extends to the end of
            // the output.
            return screen.Substring(0, (screen + "> ").IndexOf("> "));
        }

        /// <summary>
        /// Uses the local date and the current culture's short format, matching how the list prints
        /// its dates.
        /// </summary>
        static string Day(int days) => DateTime.Today.AddDays(days).ToShortDateString();

        [Fact]
        public async Task SharingTheWholePlantWithAPinSendsItToTheCloud()
        {
            await using var cloud = await StartCloud();
            // "1234" is typed first and then replaced by "12345", so the screen after four digits
            // shows Next disabled before the five-digit PIN goes through.
            var output = PhoneRun.Run(SignIn("anna@example.com", "yesly123") + ShareList + @"tap fab
tap shareEntirePlantItem
type share_name Bruno
type share_last_name Bianchi
type share_email bruno@example.com
tap button_next
tap button_next
type share_pin 1234
type share_pin 12345
tap button_next
tap button_next
" + Settle, cloud.Url);
            Assert.Contains("> tap shareEntirePlantItem\n== ShareNewActivity", output);
            // four digits are no PIN; the summary names the plant ShareNewActivity loaded from the extra
            Assert.Contains("share_pin TextInputLayout \"1234\"\n  button_prev Button \"Back\"\n  button_next Button \"Next\" disabled", output);
            Assert.Contains("summary_plant TextView \"Home: Home\"\n  summary_devices TextView \"All devices\"\n  summary_user TextView \"Bruno Bianchi - bruno@example.com\"\n  summary_pin TextView \"PIN: 12345\"", output);
            // The last "wait 1000" follows the final Next, by which time the app is back on the
            // share list with the new entry.
            Assert.Contains("== ShareListActivity\n", Screen(output, "wait 1000"));
            Assert.Contains($"[0] title=\"Bruno Bianchi - bruno@example.com\" text=\"Sent on {Day(0)}\"", Screen(output, "wait 1000"));
            // Single also checks that the flow sent exactly one share.
            var share = Assert.Single(cloud.State.Shares);
            Assert.True(share.HasPin && share.AccessData == null && share.Status == "PENDING" && share.PlantHandle == Plant);
            // The stored hash opens with the typed PIN, so the app encoded the plant data with it.
            Assert.True(Cloud.State.Opens(share, "12345"));
            Assert.DoesNotContain("CRASH", output);
        }

        [Fact]
        public async Task SharingChosenDevicesNeedsOneDeviceAValidRecipientAndMaySkipThePin()
        {
            await using var cloud = await StartCloud();
            // Worktop is ticked, unticked and ticked again. An incomplete email keeps Next
            // disabled. The sender's own address then passes the form but is refused by the cloud.
            // Going back twice reaches the recipient step, where a valid address is typed and the
            // share is sent without a PIN.
            var output = PhoneRun.Run(SignIn("anna@example.com", "yesly123") + ShareList + @"tap fab
tap selectDevicesItem
item list 4
item list 4
item list 4
tap button_next
type share_name Carla
type share_last_name Neri
type share_email carla@example
type share_email anna@example.com
tap button_next
tap button_skip
tap button_next
" + Settle + @"tap button_prev
tap button_prev
type share_email carla@example.com
tap button_next
tap button_skip
tap button_next
" + Settle, cloud.Url);
            // Before any tick the device step shows Next disabled and the Back button hidden.
            Assert.Contains("[4] title=\"Worktop\"\n  empty_state ScrollView gone\n  button_prev Button \"Back\" invisible\n  button_next Button \"Next\" disabled", output);
            // ticking Worktop enables Next, unticking it disables it again
            var steps = output.Split("> item list 4\n");
            Assert.Contains("button_next Button \"Next\"\n", steps[1]);
            Assert.Contains("button_next Button \"Next\" disabled", steps[2]);
            Assert.Contains("share_email TextInputLayout \"carla@example\"\n  button_prev Button \"Back\"\n  button_next Button \"Next\" disabled", output);
            Assert.Contains("summary_devices TextView \"1 devices\"\n  summary_user TextView \"Carla Neri - carla@example.com\"\n  summary_pin TextView \"No PIN\"", output);
            // the cloud refuses a share with oneself: the error shows and the steps keep what was typed
            Assert.Contains("toast \"Something went wrong. Try later.\"", output);
            // The last "tap button_prev" lands on the recipient step, which still holds the
            // refused address.
            Assert.Contains("share_name TextInputLayout \"Carla\"\n  share_last_name TextInputLayout \"Neri\"\n  share_email TextInputLayout \"anna@example.com\"", Screen(output, "tap button_prev"));
            // Only the second submission was stored, because the cloud refused the first.
            var share = Assert.Single(cloud.State.Shares);
            Assert.False(share.HasPin);
            Assert.True(Cloud.State.Opens(share, "00000"));
            // AccessData lists only the chosen device handle, and a partial share has no PIN.
            Assert.Equal("0bc718bd-20ea-4685-aaec-19cb8ad6df34", (string)JObject.Parse(share.AccessData)["devices"].Single());
        }

        [Fact]
        public async Task TheSentListShowsEachShareWithItsState()
        {
            await using var cloud = await StartCloud();
            // The shares are added oldest first, 3, 2 and 1 days back. The first one's recipient
            // is then changed to the technician.
            cloud.State.Shares.AddRange(new[] { Share(null, "ACCEPTED", 3), Share(null, "REJECTED", 2), Share("12345", "PENDING", 1) });
            (cloud.State.Shares[0].RecipientEmail, cloud.State.Shares[0].RecipientGivenName, cloud.State.Shares[0].RecipientLastName) = ("tom@example.com", "Tom", "Verdi");
            var output = PhoneRun.Run(SignIn("anna@example.com", "yesly123") + ShareList, cloud.Url);
            // The list shows the shares in the reverse of the order they were added, which here is
            // also newest first. Each line uses the date that matches its status.
            Assert.Contains($"list RecyclerView 3 items\n    [0] title=\"Bruno Bianchi - bruno@example.com\" text=\"Sent on {Day(-1)}\"\n"
                + $"    [1] title=\"Bruno Bianchi - bruno@example.com\" text=\"Refused on {Day(-2)}\"\n"
                + $"    [2] title=\"Tom Verdi - tom@example.com\" text=\"Accepted on {Day(-3)}\"", output);
        }

        [Fact]
        public async Task TheRecipientAcceptsWithThePinAndGetsThePlant()
        {
            await using var cloud = await StartCloud();
            // The share waits with PIN "12345" for the recipient to find it.
            cloud.State.Shares.Add(Share("12345"));
            // OK after four digits does nothing. "9" fills the fifth digit and Cancel deletes it.
            // "5" then completes 12345, and OK accepts the share.
            var output = PhoneRun.Run(SignIn("bruno@example.com", "bruno123") + @"tap shareCheckButton
tap shareFoundLayout
item list 0
tap button_accept
tap n1
tap n2
tap n3
tap n4
tap okButton
tap n9
tap cancelButton
tap n5
tap okButton
" + Settle + "item list 0\n", cloud.Url);
            Assert.Contains("shareFoundText TextView \"1 homes shared with you\"", output);
            Assert.Contains("[0] title=\"Home\" subtitle=\"From Anna Rossi <anna@example.com> on", output);
            Assert.Contains("text TextView \"Anna Rossi shared a home with you. Add it?\"", output);
            // OK waits for five digits; Cancel deletes the last one
            Assert.Contains("> tap okButton\n== AskPinActivity", output);
            // With "9" typed, the fifth dot, digits_4, is filled.
            Assert.Contains("digits_3 TextView \"●\"\n  digits_4 TextView \"●\"", Screen(output, "tap n9"));
            Assert.Contains("digits_3 TextView \"●\"\n  digits_4 TextView \"\"", Screen(output, "tap cancelButton"));
            // back on the main screen the chooser lists the new plant; choosing it shows its rooms
            Assert.Contains("header_text2 TextView \"1 home\"", Screen(output, "wait 1000"));
            // The plant chooser lists the accepted plant with its rooms and devices as the seed
            // holds them.
            Assert.Contains("list RecyclerView 1 items\n    [0] title=\"Home\" text_1=\"2 rooms\" text_2=\"3 devices\"", Screen(output, "wait 1000"));
            Assert.Contains("[0] title1=\"Living room\" text1=\"2 devices, 0 scenarios\"", Screen(output, "item list 0"));
            // The recipient joins the plant as a plain user holding the key slot the seed gained.
            var bruno = cloud.State.Plants[0].Users.Single(m => m.Email == "bruno@example.com");
            Assert.Equal(("USER", 2), (bruno.Role, bruno.ClientKeyIndex));
            Assert.Equal("ACCEPTED", cloud.State.Shares[0].Status);
        }

        [Fact]
        public async Task AWrongPinIsRefusedAndIgnoringRejectsTheShareForTheSender()
        {
            // The PIN 54321 is entered in reverse order, so it cannot open the share. Choosing the
            // share again and ignoring it then ends it.
            await using var cloud = await StartCloud();
            cloud.State.Shares.Add(Share("12345"));
            var output = PhoneRun.Run(SignIn("bruno@example.com", "bruno123") + @"tap shareCheckButton
tap shareFoundLayout
item list 0
tap button_accept
tap n5
tap n4
tap n3
tap n2
tap n1
tap okButton
" + Settle + @"item list 0
tap button_ignore
" + Settle, cloud.Url);
            // A refused PIN returns to the incoming-share screen instead of the PIN pad.
            Assert.Contains("> tap okButton\n== IncomingPlantSharedActivity", output);
            Assert.Contains("toast \"The shared home could not be added.\"", output);
            Assert.Contains("== MainActivity", Screen(output, "wait 1000"));
            Assert.Equal("REJECTED", cloud.State.Shares[0].Status);
            // Ignoring the share leaves the recipient outside the plant.
            Assert.Null(cloud.State.Plants[0].Member(cloud.State.FindUser("bruno@example.com")));

            // A second phone run as the sender sees the recipient's refusal dated today.
            output = PhoneRun.Run(SignIn("anna@example.com", "yesly123") + ShareList, cloud.Url);
            Assert.Contains($"[0] title=\"Bruno Bianchi - bruno@example.com\" text=\"Refused on {Day(0)}\"", output);
        }

        [Fact]
        public async Task LeavingTheHomesWhileTheShareCheckWaitsOnTheCloud()
        {
            await using var cloud = await StartCloud();
            cloud.State.Shares.Add(Share("12345"));
            // The share lookup answers after 2.5 s. The script leaves for the profile tab during
            // that time, and the 4 s wait lets the late reply arrive after the screen has changed.
            cloud.State.Latency["/_api/v1.2/plants/shared-by-recipient"] = 2500;
            var output = PhoneRun.Run(SignIn("bruno@example.com", "bruno123") + "tap shareCheckButton\nmenu menuProfile\nwait 4000\n", cloud.Url);
            // The screen right after the tap still shows the progress layout, because the reply is
            // delayed.
            Assert.Contains("shareProgressLayout LinearLayout\n", Screen(output, "tap shareCheckButton"));
            Assert.Contains("text TextView \"bruno@example.com\"", Screen(output, "wait 4000"));
            Assert.DoesNotContain("CRASH", output);
        }

        [Fact]
        public async Task TheOwnerGivesATechnicianOneDayOfAccess()
        {
            // Opens the sixth settings entry (technicians), picks the only technician, and chooses
            // "One day" from the policy dialog.
            await using var cloud = await StartCloud();
            var output = PhoneRun.Run(SignIn("anna@example.com", "yesly123") + @"item list 0
tap toolbar_action_settings
item list 5
" + Settle + @"item ContactList 0
tap PolicyType
dialog 2
tap ButtonSave
" + Settle, cloud.Url);
            // The technician starts with the "forever" policy from the seed, shown as "Always".
            Assert.Contains("header_text2 TextView \"1 technicians\"\n  header_dark LinearLayout gone\n  ContactList RecyclerView 1 items\n    [0] Name=\"Tom Verdi\" EMail=\"tom@example.com\" AccessPolicy=\"Always\"", output);
            Assert.Contains("buttons: [0] No access [1] Always [2] One day [3] Custom period", output);
            Assert.Contains($"== PermissionsListActivity", Screen(output, "wait 1000"));
            Assert.Contains($"[0] Name=\"Tom Verdi\" EMail=\"tom@example.com\" AccessPolicy=\"On {Day(0)}\"", Screen(output, "wait 1000"));
            // The one-day access starts no later than now and ends after now.
            var tom = cloud.State.Plants[0].Member(cloud.State.FindUser("tom@example.com"));
            Assert.Equal("one-day", tom.AccessPolicy);
            Assert.True(tom.AccessFrom <= DateTime.UtcNow && DateTime.UtcNow < tom.AccessTo);
            // Save sent the plant too: its new version carries the policy to the technician's phone
            Assert.Equal(2, cloud.State.Plants[0].Version);
        }

        [Fact]
        public async Task ACustomPeriodKeepsItsDatesInOrderFromTodayOn()
        {
            await using var cloud = await StartCloud();
            // The policy is set to custom on the cloud without From or To dates, so the phone
            // first shows "Not set".
            cloud.State.Plants[0].Member(cloud.State.FindUser("tom@example.com")).AccessPolicy = "custom";
            // The first visit sets From to day +1 and leaves with back. The second visit's To of
            // +4 moves From to +3 rather than keeping +1, so the first edit was not kept. Choosing
            // Custom again resets to today and tomorrow, then the later date edits are applied
            // before saving.
            var output = PhoneRun.Run(SignIn("anna@example.com", "yesly123") + $@"item list 0
tap toolbar_action_settings
item list 5
{Settle}item ContactList 0
tap PeriodPolicyFrom
date {DateTime.Today.AddDays(1):yyyy-MM-dd}
dialog 1
back
{Settle}item ContactList 0
tap PeriodPolicyTo
date {DateTime.Today.AddDays(4):yyyy-MM-dd}
dialog 1
tap PolicyType
dialog 3
tap PeriodPolicyFrom
date {DateTime.Today.AddDays(-1):yyyy-MM-dd}
date {DateTime.Today.AddDays(5):yyyy-MM-dd}
dialog 1
tap PeriodPolicyTo
date {DateTime.Today.AddDays(3):yyyy-MM-dd}
dialog 1
tap ButtonSave
{Settle}", cloud.Url);
            // Builds the expected screen block for a period from day `from` to day `to`, counted
            // from today.
            string Period(int from, int to) => $"Title2 TextView \"Custom period\"\n  PeriodPolicy LinearLayout\n  PeriodPolicyFrom ConstraintLayout\n  Title1 TextView \"From\"\n  Title2 TextView \"{Day(from)}\"\n  PeriodPolicyTo ConstraintLayout\n  Title1 TextView \"To\"\n  Title2 TextView \"{Day(to)}\"";
            // tom's period has no dates in the cloud: the first date chosen sets the other a day apart
            Assert.Contains("AccessPolicy=\"From Not set to Not set\"", output);
            Assert.Contains("Title2 TextView \"Not set\"\n  PeriodPolicyTo ConstraintLayout\n  Title1 TextView \"To\"\n  Title2 TextView \"Not set\"", output);
            Assert.Contains(Period(1, 2), output);
            Assert.Contains(Period(3, 4), output);
            // custom starts today for two days; no day before today can be picked
            Assert.Contains("> dialog 3\n== PermissionsEditActivity", output);
            Assert.Contains(Period(0, 1), output);
            // A date before today is refused at the picker, so the run prints that nothing
            // happened.
            Assert.Contains($"> date {DateTime.Today.AddDays(-1):yyyy-MM-dd}\n! nothing happened", output);
            // a start after the end moves the end to the next day; an end before the start moves the start to the day before
            Assert.Contains(Period(5, 6), output);
            Assert.Contains(Period(2, 3), output);
            // The saved period reads from day +2 to day +3 in the technician list.
            Assert.Contains($"AccessPolicy=\"From {Day(2)} to {Day(3)}\"", Screen(output, "wait 1000"));
            var tom = cloud.State.Plants[0].Member(cloud.State.FindUser("tom@example.com"));
            // The cloud stores From as local midnight of day +2 and To as one second before local
            // midnight of day +4, which is the end of day +3. Both are converted to UTC.
            Assert.Equal(("custom", (DateTime?)DateTime.Today.AddDays(2).ToUniversalTime(), (DateTime?)DateTime.Today.AddDays(4).AddSeconds(-1).ToUniversalTime()), (tom.AccessPolicy, tom.AccessFrom, tom.AccessTo));
        }
    }
}
