/*
 * Covers sign-in, token refresh and expiry, sign-out, pushed user-document changes and the sign-in
 * form against the fixture's local server. UserManager persists the context that a new UserStore
 * reads back, so tests compare the returned UserContext with the store. Tests that involve App
 * install one through NewApp and set the static App.UserContext. They reset both with ClearApp in
 * finally, because that state is static.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Windows.Forms;
using LAYER;
using LAYER.Common;
using LAYER.DataContracts;
using Layer.Common.DataContracts;
using Xunit;

namespace Layer.Tests
{
    public class SignInTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Upper bound for each wait on a pushed document or on completion; a push that arrives
        /// later fails the test.
        /// </summary>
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

            // u1 and Test User are the seeded account's id and display name.
            Assert.Equal(("u1", "Test User"), (user.LocalId, user.DisplayName));
            Assert.Equal((user.LocalId, user.DisplayName, user.Token, user.RefreshToken), (store.LocalId, store.DisplayName, store.Token, store.RefreshToken));
            Assert.Equal(user.ExpiresIn, store.ExpiresIn);
            // CreatedAt is compared within one second, not exactly.
            Assert.Equal(user.CreatedAt.Value, store.CreatedAt.Value, TimeSpan.FromSeconds(1));
            Assert.False(user.HasTokenExpired());
        }

        [Fact]
        public void WrongPasswordSignsNobodyIn()
        {
            // A wrong password yields null rather than an exception.
            Assert.Null(_server.UserManager.SignInUser(new UserContext(), ServerFixture.Email, "wrong").Result);
        }

        [Fact]
        public void RefreshGivesANewTokenAndAnUnknownRefreshTokenNone()
        {
            var user = _server.SignIn();

            var refreshed = _server.UserManager.RefreshUserToken(user).Result;
            // The refused call keeps the real LocalId, so only the refresh token makes it fail.
            var refused = _server.UserManager.RefreshUserToken(new UserContext { LocalId = user.LocalId, RefreshToken = "unknown" }).Result;

            Assert.Equal(user.LocalId, refreshed.LocalId);
            Assert.NotEqual(user.Token, refreshed.Token);
            // GetUserDocument returning a document with the refreshed context shows that the new
            // token is accepted.
            Assert.NotNull(_server.UserManager.GetUserDocument(refreshed));
            Assert.Null(refused);
        }

        [Fact]
        public void TokenExpiresOnlyAfterItsLifetime()
        {
            var now = DateTime.Now;

            // With ExpiresIn 3600, a token created 3601 seconds ago has expired and one created
            // 3500 seconds ago has not.
            Assert.True(new UserContext { CreatedAt = now.AddSeconds(-3601), ExpiresIn = 3600 }.HasTokenExpired());
            Assert.False(new UserContext { CreatedAt = now.AddSeconds(-3500), ExpiresIn = 3600 }.HasTokenExpired());
            // A null context, a missing CreatedAt and a missing ExpiresIn all count as not
            // expired. Calling on a null reference works only because HasTokenExpired is an
            // extension method.
            Assert.False(((UserContext)null).HasTokenExpired());
            Assert.False(new UserContext { ExpiresIn = 3600 }.HasTokenExpired());
            Assert.False(new UserContext { CreatedAt = now.AddDays(-1) }.HasTokenExpired());
        }

        [Fact]
        public void TokenRefreshedWhenTheListenerDropsStartsTheTokenTimerAgain()
        {
            var user = _server.SignIn();
            // Back-dating CreatedAt by ExpiresIn plus one second makes the token expired before
            // the dropped connection is simulated.
            user.CreatedAt = DateTime.Now.AddSeconds(-user.ExpiresIn.Value - 1);
            App.UserContext = user;
            var listener = new UserListener(new SynchronizationContext());
            var app = _server.NewApp(("_userListener", listener));
            try
            {
                // ConnectionClosed must replace the expired token and leave the private _timer
                // enabled.
                app.ConnectionClosed();

                Assert.NotEqual(user.Token, App.UserContext.Token);
                // The null-conditional yields bool?, and Assert.True fails on null, so a missing
                // timer fails too.
                Assert.True(((System.Timers.Timer)typeof(App).GetField("_timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app))?.Enabled);
            }
            finally
            {
                // The listener and the private StopTimer are stopped so that background work does
                // not outlive the test.
                listener.StopListening();
                typeof(App).GetMethod("StopTimer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(app, null);
                ServerFixture.ClearApp();
            }
        }

        [Fact]
        public void RefreshThatCannotReachTheServerLeavesTheSignOutToTheUIThread()
        {
            // PostCounter stands in for the UI context and only counts posts without running them,
            // so the sign-out is observed, not executed.
            var context = new PostCounter();
            var app = _server.NewApp(("_uiContext", context));
            App.UserContext = _server.SignIn();
            var host = Environment.GetEnvironmentVariable("FIREBASE_AUTH_EMULATOR_HOST");
            // The auth emulator variable points at a free port that nothing listens on, so the
            // refresh cannot connect.
            Environment.SetEnvironmentVariable("FIREBASE_AUTH_EMULATOR_HOST", "127.0.0.1:" + ServerFixture.FreePort());
            try
            {
                Assert.False(app.RefreshToken().Result);
                // The failed refresh returns false and posts exactly once to the UI context.
                Assert.Equal(1, context.Posts);
            }
            finally
            {
                // The original host is restored so that later tests reach the server again.
                Environment.SetEnvironmentVariable("FIREBASE_AUTH_EMULATOR_HOST", host);
                ServerFixture.ClearApp();
            }
        }

        [Fact]
        public void SignOutSavesAnEmptyContext()
        {
            var user = _server.UserManager.SignOutUser(_server.SignIn());
            var store = new UserStore();

            Assert.Null(user.Token);
            Assert.All(new[] { store.LocalId, store.Token, store.RefreshToken }, value => Assert.True(string.IsNullOrEmpty(value)));
            // Numeric and date fields are cleared to null, while the string fields may be null or
            // empty.
            Assert.Equal(((int?)null, (DateTime?)null), (store.ExpiresIn, store.CreatedAt));
        }

        [Fact]
        public void ServerChangeToTheUserDocumentReachesTheSubscriberUntilCancelled()
        {
            var user = _server.SignIn();
            var documents = new BlockingCollection<UserDocument>();
            var completed = new ManualResetEventSlim();
            var source = new CancellationTokenSource();

            // Pushed documents go into the blocking collection, errors are ignored, and completion
            // sets the event; disposing the subscription ends it.
            using (_server.UserManager.WhenUserDocumentChanges(user, source).Subscribe(documents.Add, _ => { }, completed.Set))
            {
                // The first push is the current document, whose RevitId is still null.
                Assert.True(documents.TryTake(out var current, Timeout));
                Assert.Null(current.RevitId);

                // Patched elementId, externalId and clientType surface as RevitId,
                // ElementExternalId and App in the next push.
                PatchUserDocument(user, "{\"elementId\":{\"stringValue\":\"300\"},\"externalId\":{\"stringValue\":\"x-300\"},\"clientType\":{\"stringValue\":\"web\"}}");
                Assert.True(documents.TryTake(out var changed, Timeout));
                Assert.Equal(("300", "x-300", "web"), (changed.RevitId, changed.ElementExternalId, changed.App));

                // After cancelling, the stream must complete, and a later patch must produce no
                // push within one second.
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
                // Controls are looked up by name, so renaming them in the form breaks this test.
                var button = (Button)form.Controls["signInButton"];
                var message = form.Controls["messageLabel"];

                button.PerformClick();
                // With both fields empty, the email message is shown first.
                Assert.Equal("Email is required.", message.Text);

                form.Controls["emailTextBox"].Text = ServerFixture.Email;
                button.PerformClick();
                Assert.Equal("Password is required.", message.Text);
                // DialogResult stays None, so the form has not closed.
                Assert.Equal(DialogResult.None, form.DialogResult);
            }
        }

        /// <summary>
        /// The callback is dropped, and Posts is a plain field incremented without locking.
        /// </summary>
        private sealed class PostCounter : SynchronizationContext
        {
            public int Posts;

            public override void Post(SendOrPostCallback callback, object state) => Posts++;
        }

        /// <summary>
        /// Writes the user's revitLocation on the server, as the web app does.
        /// </summary>
        private void PatchUserDocument(UserContext user, string locationFields)
        {
            // The update mask limits the write to revitLocation, so the other fields of the user
            // document are kept; the location fields are wrapped as a mapValue.
            Assert.True(_server.PatchDocument(user, $"users/{user.LocalId}?updateMask.fieldPaths=revitLocation", "{\"revitLocation\":{\"mapValue\":{\"fields\":" + locationFields + "}}}"));
        }
    }
}
