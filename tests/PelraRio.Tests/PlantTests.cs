using System.Linq;
using System.Threading.Tasks;
using Cloud;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PelraRio.Tests
{
    // Plants and rooms (issue 5): sync and choose, plant settings, delete, plant details, room settings.
    public class PlantTests
    {
        const string Settings = "item list 0\ntap toolbar_action_settings\n";

        static string SignInAs(string email, string password) => PhoneRun.FirstRun + $"tap buttonSignin\ntype textInputEmail {email}\ntype textInputPassword {password}\ntap buttonSignIn\n";

        static Plant Home(Server cloud) => cloud.State.Plants.Single(p => p.Name != "Cottage");

        static string[] Rooms(Server cloud) => Home(cloud).Users[0].HomeSettings["rooms"].Select(r => $"{r["Name"]} {r["Icon"]} {r["Color"]}").ToArray();

        [Fact]
        public async Task SignedInUserChoosesAPlantAndComesBackToTheChooser()
        {
            await using var cloud = await Server.StartAsync("http://127.0.0.1:0", PhoneRun.SeedPath);
            var output = PhoneRun.Run(PhoneRun.SignIn + "item list 0\nmenu menuChoosePlant", cloud.Url);
            Assert.Contains("header_text2 TextView \"1 home\"\n", output);
            Assert.Contains("[0] title=\"Home\" text_1=\"2 rooms\" text_2=\"3 devices\"", output);
            Assert.Contains("> item list 0\n== MainActivity", output);
            Assert.Contains("header_text1 TextView \"Home\"", output.Split("> item list 0")[1]);
            Assert.Contains("header_text1 TextView \"Choose a home\"", output.Split("> menu menuChoosePlant")[1]);
            Assert.DoesNotContain("CRASH", output);
        }

        [Fact]
        public async Task RenameAndIconReachASecondPhoneOfTheSameUser()
        {
            await using var cloud = await Server.StartAsync("http://127.0.0.1:0", PhoneRun.SeedPath);
            var second = PhoneRun.NewDataFolder();
            Assert.Contains("title=\"Home\"", PhoneRun.Run(PhoneRun.SignIn, cloud.Url, second));

            var output = PhoneRun.Run(PhoneRun.SignIn + Settings + "item list 0\ntap button1\ntype TextField Casa\ntap toolbar_action_settings\ntap button2\nitem RecyclerView 2\nback", cloud.Url);
            Assert.Contains("list_item_action_text TextView \"Casa\"", output);
            Assert.Contains("list_item_icon ImageView image=plant_apartment_small", output);
            Assert.Contains("== PlantSettingsActivity", output.Split("> back")[1]);
            Assert.Equal("Casa", Home(cloud).Name);
            Assert.Equal("plant_apartment", (string)Home(cloud).Users[0].HomeSettings["settings"]["Icon"]);

            output = PhoneRun.Run("item list 0", cloud.Url, second);
            Assert.Contains("[0] title=\"Casa\" text_1=\"2 rooms\"", output);
            Assert.Contains("header_image ImageView image=plant_apartment_medium\n  header_text1 TextView \"Casa\"", output);
        }

        [Fact]
        public async Task DeletedPlantReachesTheCloudAndLeavesTheEmptyState()
        {
            await using var cloud = await Server.StartAsync("http://127.0.0.1:0", PhoneRun.SeedPath);
            var output = PhoneRun.Run(PhoneRun.SignIn + Settings + "item list 7\ndialog 0", cloud.Url);
            Assert.Contains("buttons: [0] Delete [1] Cancel", output);
            Assert.Equal("DELETED", Home(cloud).Status);
            output = output.Split("> dialog 0")[1];
            Assert.Contains("list RecyclerView 0 items gone", output);
            Assert.Contains("title TextView \"No homes\"", output);
        }

        [Fact]
        public async Task NewRoomIsCountedAndSent()
        {
            await using var cloud = await Server.StartAsync("http://127.0.0.1:0", PhoneRun.SeedPath);
            // the user leaves the app and comes back before saving: the name, colour and icon stay
            var output = PhoneRun.Run(PhoneRun.SignIn + Settings + "item list 1\ntap fabButton\ntype roomName Office\nitem colorRecyclerView 3\nitem imageRecyclerView 4\nleave\nreturn\ntap toolbar_action_settings", cloud.Url);
            Assert.Contains("imageRecyclerView RecyclerView 13 items", output);
            Assert.Contains("colorRecyclerView RecyclerView 12 items", output);
            output = output.Split("> tap toolbar_action_settings").Last();
            Assert.Contains("header_text2 TextView \"3 rooms\"", output);
            Assert.Contains("[2] list_item_title=\"Office\" list_item_action_text=\"0 devices\"", output);
            Assert.Contains("Office room_bedroom deep_purple", Rooms(cloud));
        }

        [Fact]
        public async Task SyncedHomeSettingsPutTheScenarioInItsRoom()
        {
            await using var cloud = await Server.StartAsync("http://127.0.0.1:0", PhoneRun.SeedPath);
            var settings = Home(cloud).HomeSettings;
            var evening = settings["remotes"].Last;
            evening.Remove();
            var phone = PhoneRun.NewDataFolder();
            PhoneRun.Run(PhoneRun.SignIn + "item list 0", cloud.Url, phone);

            // the home settings change elsewhere, the scenario goes in the kitchen, and the cloud asks the phone to sync them
            ((JArray)settings["remotes"]).Add(evening);
            ((JArray)settings["roomRemotes"]).Add(new JObject { ["RoomHandle"] = settings["rooms"][1]["Handle"], ["RemoteHandle"] = evening["Handle"] });
            Home(cloud).Users[0].SyncHomeSettings = true;
            Home(cloud).Version++;
            var output = PhoneRun.Run("wait 1500", cloud.Url, phone).Split("> wait 1500").Last();
            Assert.Contains("[1] title1=\"Kitchen\" text1=\"1 devices, 1 scenarios\"", output);
            Assert.DoesNotContain("title1=\"Evening\"", output);
        }

        [Fact]
        public async Task RoomIsEditedAndDeleted()
        {
            await using var cloud = await Server.StartAsync("http://127.0.0.1:0", PhoneRun.SeedPath);
            var output = PhoneRun.Run(PhoneRun.SignIn + Settings + "item list 1\nitem list 1\nitem list 0\ntap button1\ntype TextField Cucina\ntap toolbar_action_settings\ntap button2\nitem RecyclerView 2\ntap button3\nitem RecyclerView 5\nback\nback\nitem list 0\nitem list 3\ndialog 0", cloud.Url);
            Assert.Contains("header_text2 TextView \"1 device, 0 scenarios\"", output);
            Assert.Contains("header_text1 TextView \"Cucina\"", output);
            Assert.Contains("buttons: [0] Delete [1] Cancel", output);
            output = output.Split("> dialog 0")[1];
            Assert.Contains("list RecyclerView 1 items\n    [0] list_item_title=\"Cucina\" list_item_action_text=\"1 device\"", output);
            Assert.Equal(new[] { "Cucina room_basement blue" }, Rooms(cloud));
        }

        [Theory]
        [InlineData("TECH", "Appearance,Rooms,Devices,Gateways,,Delete home")]
        [InlineData("USER", "Delete home")]
        public async Task RightsFilterTheSettingsMenuAndAPlainUserOnlyLeaves(string role, string menu)
        {
            await using var cloud = await Server.StartAsync("http://127.0.0.1:0", PhoneRun.SeedPath);
            cloud.State.AddUser("bob@example.com", "Bob", "Bianchi", "secret1");
            Home(cloud).Users.Add(new Member { Email = "bob@example.com", Role = role });
            var output = PhoneRun.Run(SignInAs("bob@example.com", "secret1") + Settings + (role == "USER" ? "item list 0\ndialog 0" : ""), cloud.Url);
            var items = output.Split("== PlantSettingsActivity")[1].Split("\n").Where(l => l.StartsWith("    [")).Select(l => l.Split('"').ElementAtOrDefault(1) ?? "");
            Assert.Equal(menu, string.Join(",", items));
            if (role == "USER")
            {
                Assert.Equal("ACTIVE", Home(cloud).Status);
                Assert.Equal(new[] { "anna@example.com" }, Home(cloud).Users.Select(m => m.Email));
                Assert.Contains("title TextView \"No homes\"", output.Split("> dialog 0")[1]);
            }
        }

        [Fact]
        public async Task TheOtherPlantSurvivesAnUpdateAndOfflineNothingIsDeleted()
        {
            var phone = PhoneRun.NewDataFolder();
            string url;
            await using (var cloud = await Server.StartAsync("http://127.0.0.1:0", PhoneRun.SeedPath))
            {
                url = cloud.Url;
                cloud.State.Plants.Add(new Plant { Name = "Cottage", Users = { new Member { Email = "anna@example.com" } } });
                PhoneRun.Run(PhoneRun.SignIn + Settings + "item list 0\ntap button1\ntype TextField Casa\ntap toolbar_action_settings", url, phone);
            }
            var output = PhoneRun.Run("menu menuChoosePlant\nitem list 1\ntap toolbar_action_settings\nitem list 7\ndialog 0\nmenu menuChoosePlant", url, phone);
            Assert.Contains("toast \"The server did not answer. Try later.\"", output);
            // the chosen plant stays active: the next start opens its grid
            Assert.Contains("header_text1 TextView \"Casa\"", output.Split("> menu")[0]);
            foreach (var chooser in output.Split("> menu menuChoosePlant").Skip(1))
            {
                Assert.Contains("header_text2 TextView \"2 homes\"", chooser);
                Assert.Contains("[1] title=\"Cottage\"", chooser);
            }
        }
    }
}
