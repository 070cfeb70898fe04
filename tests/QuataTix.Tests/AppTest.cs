using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using QuataTix.Host;
using QuataTix.Server;
using Xunit;

namespace QuataTix.Tests
{
    // The app's tests share the stand-ins' static state (Application.Current, the popup stack...), so they run one by one.
    [CollectionDefinition("app", DisableParallelization = true)]
    public class AppCollection
    {
    }

    // Each test: a fresh server stand-in on a free loopback port (QUATATIX_SERVER points at it) and a fresh database
    // folder for the app; Start() starts App on the host's phone as the host does.
    [Collection("app")]
    public abstract class AppTest : IDisposable
    {
        /// <summary>
        /// A new folder per test instance, so no test sees the database left by another.
        /// </summary>
        readonly string dataHome = Path.Combine(Path.GetTempPath(), "quatatix-tests", Guid.NewGuid().ToString("N"));
        readonly WebApplication server;

        protected AppTest()
        {
            // Port 0 lets the system choose a free port, so a server left over from an earlier
            // test never collides; the real address is known only after StartAsync.
            server = ServerHost.Create(new[] { "--urls", "http://127.0.0.1:0" });
            server.StartAsync().GetAwaiter().GetResult();
            Store = server.Services.GetRequiredService<Store>();
            Environment.SetEnvironmentVariable("QUATATIX_SERVER", ServerHost.BaseAddress(server));
            Directory.CreateDirectory(dataHome);
            // Set before Start() so the app creates its database in this test's folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            QuataTix.Helpers.SxAppConfig.ActiveUser = null; // as in a newly started app
        }

        protected Store Store { get; }
        protected Phone Phone { get; private set; }

        protected Phone Start(string idiom = "tablet", string platform = Xamarin.Forms.Device.Android)
        {
            Phone = Phone.Start(idiom, platform);
            return Phone;
        }

        // The page on top of the navigation stack (under any popup).
        protected Xamarin.Forms.Page CurrentPage => ((Xamarin.Forms.NavigationPage)Phone.App.MainPage).CurrentPage;

        // Closes the app, as when the phone stops it.
        protected void Stop()
        {
            Phone.Dispose();
            // Cleared so Dispose does not dispose the same phone a second time.
            Phone = null;
            // Cleared so the next Start() begins with no user, as the constructor leaves it.
            QuataTix.Helpers.SxAppConfig.ActiveUser = null;
        }

        // Starts the app and logs in through the log-in page.
        protected Phone LogIn(string idiom = "tablet", string email = "worker@demo.example", string platform = Xamarin.Forms.Device.Android)
        {
            Start(idiom, platform);
            Phone.Do("type envEntry demo");
            Phone.Do("type emailEntry " + email);
            Phone.Do("type passwordEntry password1");
            Phone.Do("tap loginBtn");
            return Phone;
        }

        // Runs the steps with the app pointed at a gateway that answers every request with 502 and an HTML page.
        protected void BehindFailingGateway(Action steps)
        {
            var gateway = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0" });
            // Run is terminal: every request, whatever its path, gets the 502 page.
            gateway.Run(ctx => { ctx.Response.StatusCode = 502; return ctx.Response.WriteAsync("<html><body>502 Bad Gateway</body></html>"); });
            gateway.StartAsync().GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable("QUATATIX_SERVER", ServerHost.BaseAddress(gateway));
            try
            {
                steps();
            }
            finally
            {
                // In finally, so the later steps and Dispose use the test's own server even when
                // the steps throw.
                Environment.SetEnvironmentVariable("QUATATIX_SERVER", ServerHost.BaseAddress(server));
                gateway.StopAsync().GetAwaiter().GetResult();
            }
        }

        // A flashing tile changes its colour every second: its next changes come on the UI thread.
        protected void AssertFlashesOnTheUiThread(Xamarin.Forms.Grid tile)
        {
            // Read on the UI thread itself, to compare it by reference with the threads the
            // handler records.
            var ui = Phone.Ui.Invoke(() => Thread.CurrentThread);
            var threads = new List<Thread>();
            // The handler may run on any thread, so the list is written and read only under its
            // lock.
            tile.PropertyChanged += (s, e) => { if (e.PropertyName == "BackgroundColor") lock (threads) threads.Add(Thread.CurrentThread); };
            // Waits at most 50 × 100 ms = 5 s, or less once two changes are seen.
            for (var i = 0; i < 50 && threads.Count < 2; i++)
                Thread.Sleep(100);
            lock (threads)
            {
                // Without this check Assert.All would pass on an empty list.
                Assert.NotEmpty(threads);
                Assert.All(threads, thread => Assert.Same(ui, thread));
            }
        }

        public void Dispose()
        {
            // Counted before the phone is disposed; asserted only at the end so the server,
            // variables and folder are still cleaned up when it fails.
            var errors = Phone?.Errors.Count ?? 0;
            if (errors > 0)
                Console.WriteLine(Phone.Errors[0]);
            Phone?.Dispose();
            server.StopAsync(new System.Threading.CancellationTokenSource(500).Token).GetAwaiter().GetResult(); // the app's hub connection stays open
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            // A file still held open must not stop the test; the folder is under the temp path.
            try { Directory.Delete(dataHome, true); } catch (IOException) { }
            Assert.Equal(0, errors);
        }
    }
}
