/*
 * Drives the login page end to end through the AppTest harness: each test starts the app, sends
 * text commands through Phone.Do and checks the returned screen dump, the current page or the
 * local SQLite database at SxAppConfig.DatabaseLocation. A successful login stores the user there,
 * and the row survives Stop and Start, which the saved-environment tests rely on. ExpireSavedUsers
 * edits those rows while the app is stopped, so the next start reads an expired token. Browsed
 * captures console output so the tests can check which pages the app opened.
 */
using System;
using System.IO;
using System.Linq;
using QuataTix.Helpers;
using QuataTix.Models;
using QuataTix.Views;
using QuataTix.Views.Phone;
using QuataTix.Views.Tablet;
using SQLite;
using Syncfusion.XForms.TextInputLayout;
using Xunit;

namespace QuataTix.Tests
{
    public class LoginPageTests : AppTest
    {
        /// <summary>
        /// Sets every saved user's token expiration to today. The expired-environment test calls it
        /// between Stop and Start so the app reads the changed rows on its next start.
        /// </summary>
        static void ExpireSavedUsers()
        {
            using (var db = new SQLiteConnection(SxAppConfig.DatabaseLocation))
                foreach (var user in db.Table<UserModel>().ToList())
                {
                    user.TokenExpirationDate = DateTime.Today;
                    // Update writes the row back by its primary key; without it only the in-memory
                    // object would change.
                    db.Update(user);
                }
        }

        /// <summary>
        /// Runs each command in turn with Console.Out redirected to a StringWriter and returns
        /// everything written, which includes the "browser: ..." lines checked below.
        /// </summary>
        string Browsed(params string[] commands)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                foreach (var command in commands)
                    Phone.Do(command);
            }
            finally
            {
                // Restored in finally so that a throwing command does not leave later tests
                // writing into this test's buffer.
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void Empty_fields_show_their_errors()
        {
            Start();
            // With all three fields empty, one login tap flags each input layout.
            Phone.Do("tap loginBtn");

            Assert.Equal("Invalid Environment", Phone.Find<SfTextInputLayout>("envEntryLayout").ErrorText);
            Assert.Equal("Invalid Email", Phone.Find<SfTextInputLayout>("emailEntryLayout").ErrorText);
            Assert.Equal("Invalid Password", Phone.Find<SfTextInputLayout>("passwordEntryLayout").ErrorText);
            Assert.IsType<LoginPage>(CurrentPage);
        }

        [Fact]
        public void A_wrong_password_shows_invalid_credentials()
        {
            Start();
            Phone.Do("type envEntry demo");
            Phone.Do("type emailEntry worker@demo.example");
            Phone.Do("type passwordEntry nope");
            // Phone.Do returns the screen dump after the command, so the password layout's error
            // can be matched as text.
            var screen = Phone.Do("tap loginBtn");

            Assert.Contains("passwordEntryLayout  SfTextInputLayout  \"Password\"  error=\"Invalid credentials\"", screen);
            Assert.IsType<LoginPage>(CurrentPage);
        }

        [Theory]
        [InlineData("tablet", typeof(TabletMainPage))]
        [InlineData("phone", typeof(PhoneMainPage))]
        public void The_seed_account_logs_in_is_saved_and_opens_the_main_page(string idiom, Type mainPage)
        {
            // After login, Single requires exactly one stored user row; zero or several rows fail
            // the test.
            LogIn(idiom);

            Assert.IsType(mainPage, CurrentPage);
            using (var db = new SQLiteConnection(SxAppConfig.DatabaseLocation))
                Assert.Equal("worker@demo.example", db.Table<UserModel>().Single().Email);
        }

        [Fact]
        public void On_the_next_start_the_saved_environment_is_listed_and_tapping_it_enters()
        {
            LogIn();
            // Restarting over the same database makes the saved user appear as a tappable entry.
            Stop();
            Start();

            Assert.Contains("\"worker@demo.example\"", Phone.Screen());
            Phone.Do("tap envContent/0/0/0");
            Assert.IsType<TabletMainPage>(CurrentPage);
        }

        [Fact]
        public void An_expired_environment_opens_the_session_expired_form_and_reconnects()
        {
            LogIn();
            Stop();
            // Run while the app is stopped, so the restart reads the expired date.
            ExpireSavedUsers();
            Start();

            // Tapping the expired entry swaps the saved list for a reconnect form, and the list
            // container disappears from the dump.
            var screen = Phone.Do("tap envContent/0/0/0");
            Assert.Contains("\"Session expired. Please log in again.\"", screen);
            Assert.Contains("loginBtn  SfButton  \"RECONNECT\"", screen);
            Assert.DoesNotContain("envContentContainer", screen);
            // Only the password is typed, so the reconnect form must already hold the environment
            // and email.
            Phone.Do("type passwordEntry password1");
            Phone.Do("tap loginBtn");
            Assert.IsType<TabletMainPage>(CurrentPage);
        }

        [Fact]
        public void Edit_shows_delete_icons_and_deleting_asks_first()
        {
            LogIn();
            Stop();
            Start();

            // The delete icon is only shown once edit mode is on.
            Assert.DoesNotContain("envContent/0/0/1", Phone.Screen());
            Assert.Contains("envContent/0/0/1  Label  \"\\ue807\"  [tap]", Phone.Do("tap envEditBtn"));
            Phone.Do("tap envContent/0/0/1");
            Assert.Equal("Remove Environment", Phone.Alert.Title);
            // Answering no keeps the saved entry on screen.
            Assert.Contains("worker@demo.example", Phone.Do("no"));
            Phone.Do("tap envContent/0/0/1");
            // Answering yes removes the only saved entry, and the plain login form comes back.
            var screen = Phone.Do("yes");

            Assert.DoesNotContain("worker@demo.example", screen);
            Assert.Contains("formContainer", screen);
        }

        [Fact]
        public void Forgot_password_sends_the_reset_for_a_known_email()
        {
            Start();
            Phone.Do("tap forgotPWBtn");
            Phone.Do("type envEntryReset demo");
            Phone.Do("type emailEntryReset nobody@demo.example");
            // An unknown email leaves the reset form open with a generic error; a known one closes
            // it and returns to the login form.
            Assert.Contains("error=\"Something went wrong...\"", Phone.Do("tap resetBtn"));

            Phone.Do("type emailEntryReset worker@demo.example");
            var screen = Phone.Do("tap resetBtn");
            Assert.DoesNotContain("resetContainer", screen);
            Assert.Contains("formContainer", screen);
        }

        [Fact]
        public void The_version_check_offers_the_store_and_the_links_open_their_pages()
        {
            // With these store versions, starting the app raises the update alert.
            Store.SetVersions("1.1.0", "1.1.0");
            Start();

            Assert.Equal("New Update", Phone.Alert.Title);
            // Accepts the update alert, then taps the three links. Each page the app opens is
            // logged as a "browser:" line.
            var browsed = Browsed("yes", "tap signUpBtn", "tap termsBtn", "tap privacyBtn");

            Assert.Contains("browser: https://play.google.com/store/apps/details?id=obrolor.obrolormobile", browsed);
            Assert.Contains("browser: https://www.vendor.example/try/", browsed);
            Assert.Contains("browser: https://www.vendor.example/terms-of-service/", browsed);
            Assert.Contains("browser: https://www.vendor.example/privacy-policy/", browsed);
        }
    }
}
