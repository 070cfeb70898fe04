using System;
using System.Threading.Tasks;
using QuataTix.Helpers;
using QuataTix.Models;
using QuataTix.Services.Auth;
using QuataTix.ViewModels;
using SQLite;
using Xunit;

namespace QuataTix.Tests
{
    public class AuthenticationTests : AppTest
    {
        static UserModel SavedUser()
        {
            using (var db = new SQLiteConnection(SxAppConfig.DatabaseLocation))
            {
                // CreateTable comes first so the query also works when nothing has been saved yet:
                // sqlite-net creates a missing table and leaves an existing one, so the failed
                // log-in test gets null rather than an error.
                db.CreateTable<UserModel>();
                return db.Table<UserModel>().FirstOrDefault();
            }
        }

        [Fact]
        public void App_starts_with_its_container_resolving_the_login_view_model()
        {
            Start();

            Assert.NotNull(App.Container.GetInstance<LoginViewModel>());
            Assert.True(SxAppConfig.IsTablet());
        }

        [Fact]
        public async Task Logging_in_saves_the_user_with_a_token_that_has_not_expired()
        {
            Start();

            // The environment is passed with spaces around it but saved as "demo", so it is
            // trimmed before use.
            Assert.Equal("success", await Authentication.Authenticate(" demo ", "worker@demo.example", "password1"));

            var user = SavedUser();
            Assert.Equal("demo", user.Environment);
            Assert.False(string.IsNullOrEmpty(user.Token));
            Assert.True(user.TokenExpirationDate.Date > DateTime.Today);
            Assert.True(Authentication.IsActiveTokenValid());
        }

        [Fact]
        public async Task A_wrong_password_fails_and_saves_nobody()
        {
            Start();

            Assert.Equal("fail", await Authentication.Authenticate("demo", "worker@demo.example", "wrong"));
            Assert.Null(SavedUser());
        }

        [Fact]
        public async Task Refreshing_stores_the_new_token_and_an_expired_token_is_refused()
        {
            Start();
            await Authentication.Authenticate("demo", "worker@demo.example", "password1");
            var first = SxAppConfig.ActiveUser.Token;

            Assert.Equal("success", await Authentication.RefreshToken());
            Assert.NotEqual(first, SavedUser().Token);

            // Once the store has expired the tokens, a second refresh fails.
            Store.ExpireTokens(null);
            Assert.Equal("fail", await Authentication.RefreshToken());
        }

        [Fact]
        public async Task Reset_password_answers_for_a_known_email_only()
        {
            Start();

            Assert.Equal("success", await Authentication.Reset("demo", "worker@demo.example"));
            Assert.Equal("fail", await Authentication.Reset("demo", "nobody@demo.example"));
        }
    }
}
