using System.Collections.Concurrent;
using System.Net.Http;
using System.Windows.Forms;
using LAYER.Common;
using LAYER.DataContracts;
using Layer.Common.DataContracts;
using Xunit;

namespace Layer.Tests
{
    public class SignInTests : IClassFixture<ServerFixture>
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        private readonly ServerFixture _server;

        public SignInTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void SignInSavesTheContextTheUserStoreReadsBack()
        {
            var user = _server.UserManager.SignInUser(new UserContext(), ServerFixture.Email, ServerFixture.Password).Result;
            var store = new UserStore();

            Assert.Equal(("u1", "Test User"), (user.LocalId, user.DisplayName));
            Assert.Equal((user.LocalId, user.DisplayName, user.Token, user.RefreshToken), (store.LocalId, store.DisplayName, store.Token, store.RefreshToken));
            Assert.Equal(user.ExpiresIn, store.ExpiresIn);
            Assert.Equal(user.CreatedAt.Value, store.CreatedAt.Value, TimeSpan.FromSeconds(1));
            Assert.False(user.HasTokenExpired());
        }

        [Fact]
        public void WrongPasswordSignsNobodyIn()
        {
            Assert.Null(_server.UserManager.SignInUser(new UserContext(), ServerFixture.Email, "wrong").Result);
        }

        [Fact]
        public void RefreshGivesANewTokenAndAnUnknownRefreshTokenNone()
        {
            var user = _server.SignIn();

            var refreshed = _server.UserManager.RefreshUserToken(user).Result;
            var refused = _server.UserManager.RefreshUserToken(new UserContext { LocalId = user.LocalId, RefreshToken = "unknown" }).Result;

            Assert.Equal(user.LocalId, refreshed.LocalId);
            Assert.NotEqual(user.Token, refreshed.Token);
            Assert.NotNull(_server.UserManager.GetUserDocument(refreshed));
            Assert.Null(refused);
        }

        [Fact]
        public void TokenExpiresOnlyAfterItsLifetime()
        {
            var now = DateTime.Now;

            Assert.True(new UserContext { CreatedAt = now.AddSeconds(-3601), ExpiresIn = 3600 }.HasTokenExpired());
            Assert.False(new UserContext { CreatedAt = now.AddSeconds(-3500), ExpiresIn = 3600 }.HasTokenExpired());
            Assert.False(((UserContext)null).HasTokenExpired());
            Assert.False(new UserContext { ExpiresIn = 3600 }.HasTokenExpired());
            Assert.False(new UserContext { CreatedAt = now.AddDays(-1) }.HasTokenExpired());
        }

        [Fact]
        public void SignOutSavesAnEmptyContext()
        {
            var user = _server.UserManager.SignOutUser(_server.SignIn());
            var store = new UserStore();

            Assert.Null(user.Token);
            Assert.All(new[] { store.LocalId, store.Token, store.RefreshToken }, value => Assert.True(string.IsNullOrEmpty(value)));
            Assert.Equal(((int?)null, (DateTime?)null), (store.ExpiresIn, store.CreatedAt));
        }

        [Fact]
        public void ServerChangeToTheUserDocumentReachesTheSubscriberUntilCancelled()
        {
            var user = _server.SignIn();
            var documents = new BlockingCollection<UserDocument>();
            var completed = new ManualResetEventSlim();
            var source = new CancellationTokenSource();

            using (_server.UserManager.WhenUserDocumentChanges(user, source).Subscribe(documents.Add, _ => { }, completed.Set))
            {
                Assert.True(documents.TryTake(out var current, Timeout));
                Assert.Null(current.RevitId);

                PatchUserDocument(user, "{\"elementId\":{\"stringValue\":\"300\"},\"externalId\":{\"stringValue\":\"x-300\"},\"clientType\":{\"stringValue\":\"web\"}}");
                Assert.True(documents.TryTake(out var changed, Timeout));
                Assert.Equal(("300", "x-300", "web"), (changed.RevitId, changed.ElementExternalId, changed.App));

                source.Cancel();
                Assert.True(completed.Wait(Timeout));
                PatchUserDocument(user, "{\"elementId\":{\"stringValue\":\"301\"}}");
                Assert.False(documents.TryTake(out _, TimeSpan.FromSeconds(1)));
            }
        }

        [Fact]
        public void SignInFormRefusesEmptyFieldsWithoutCallingTheServer()
        {
            using (var form = new LAYER.Forms.SignIn())
            {
                form.Show();
                var button = (Button)form.Controls["signInButton"];
                var message = form.Controls["messageLabel"];

                button.PerformClick();
                Assert.Equal("Email is required.", message.Text);

                form.Controls["emailTextBox"].Text = ServerFixture.Email;
                button.PerformClick();
                Assert.Equal("Password is required.", message.Text);
                Assert.Equal(DialogResult.None, form.DialogResult);
            }
        }

        /// <summary>
        /// Writes the user's revitLocation on the server, as the web app does.
        /// </summary>
        private void PatchUserDocument(UserContext user, string locationFields)
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + user.Token);
                var url = $"http://127.0.0.1:{_server.Port}/v1/{Configuration.FirestoreRootPath}/users/{user.LocalId}?updateMask.fieldPaths=revitLocation";
                var body = "{\"fields\":{\"revitLocation\":{\"mapValue\":{\"fields\":" + locationFields + "}}}}";
                var request = new HttpRequestMessage(new HttpMethod("PATCH"), url) { Content = new StringContent(body) };
                Assert.True(client.SendAsync(request).Result.IsSuccessStatusCode);
            }
        }
    }
}
