/*
 * Signs a worker in against the API for a chosen environment, keeps the result in
 * SxAppConfig.ActiveUser and in the local SQLite UserModel table, and later checks or renews that
 * token. IsActiveTokenValid, RefreshToken and IsUserAuthorized read ActiveUser without a null
 * check, so a successful Authenticate, or ActiveUser set some other way, must come first.
 * Authenticate and GetVersion turn every error into "fail" or null, while Reset and RefreshToken
 * let network errors propagate to the caller. GetVersion needs no login and always queries one
 * fixed environment name.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using QuataTix.Helpers;
using QuataTix.Models;
using Newtonsoft.Json.Linq;

namespace QuataTix.Services.Auth
{
    public static class Authentication
    {
        /// <summary>
        /// Shape of the JSON body returned by the authenticate and refresh-token calls; Newtonsoft
        /// matches property names case-insensitively by default.
        /// </summary>
        public class ResponseContent
        {
            public string Id { get; set; }
            public string Email { get; set; }
            public string Token { get; set; }
            public string Name { get; set; }
            public bool IsManager { get; set; }
            public DateTime TokenExpirationDate { get; set; }
        }

        /// <summary>
        /// Method for login user.
        /// </summary>
        /// <param name="env"></param>
        /// <param name="email"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static async Task<string> Authenticate(string env, string email, string password)
        {
            // Any exception here, including a null env or a network failure, is caught below and
            // reported as "fail".
            try
            {
                // Variables
                var endpoint = new Uri(Constants.GenerateApiUrl(env.Trim()) + $"workers/authenticate");
                // The anonymous object serializes as {"email": ..., "password": ...}, taking its
                // property names from the variables.
                var loginInfo = new { email, password };
                var jsonData = JsonConvert.SerializeObject(loginInfo);
                UserModel user;

                // Authentication process.
                var client = new HttpClient();
                var content = new StringContent(jsonData, Encoding.UTF8, "application/json");
                var formContent = await client.PostAsync(endpoint, content);

                // Check status.
                if (formContent.IsSuccessStatusCode)
                {
                    var stringResponse = await formContent.Content.ReadAsStringAsync();
                    var serializedResponse = JsonConvert.DeserializeObject<ResponseContent>(stringResponse);

                    user = new UserModel
                    {
                        Environment = env.Trim(),
                        Token = serializedResponse.Token,
                        Email = email,
                        Name = serializedResponse.Name,
                        IsManager = serializedResponse.IsManager,
                        TokenExpirationDate = serializedResponse.TokenExpirationDate
                    };
                    // ActiveUser is set before the database write, so it stays set even if saving
                    // below throws and the method then returns "fail".
                    SxAppConfig.ActiveUser = user;

                    // And Save User.
                    using (var conn = new SQLiteConnection(SxAppConfig.DatabaseLocation))
                    {
                        conn.Table<UserModel>();
                        // With sqlite-net, CreateTable creates the table when missing and
                        // otherwise leaves existing rows in place, so the lookup below cannot hit
                        // a missing table.
                        conn.CreateTable<UserModel>();
                        // Rows are keyed by exact email plus trimmed environment, so one email
                        // keeps a separate token per environment and a repeat login updates its
                        // row instead of adding another.
                        var usr = conn.Table<UserModel>().Where(u => u.Email == email && u.Environment == user.Environment).FirstOrDefault();
                        if (usr == null)
                        {
                            conn.Insert(user);
                        }
                        else
                        {
                            // Only token, expiry, name and manager flag are copied onto the stored
                            // row; its Id and other columns keep their stored values.
                            usr.Token = user.Token;
                            usr.TokenExpirationDate = user.TokenExpirationDate;
                            usr.Name = user.Name;
                            usr.IsManager = user.IsManager;
                            conn.Update(usr);
                        }
                        conn.Close();
                    }
                    return "success";
                }
                // Any non-success status, such as rejected credentials, ends here without touching
                // ActiveUser or the database.
                return "fail";
            }
            catch (Exception e)
            {
                return "fail";
            }
        }

        /// <summary>
        /// Reset Password method.
        /// </summary>
        /// <param name="env"></param>
        /// <param name="email"></param>
        /// <returns></returns>
        public static async Task<string> Reset(string env, string email)
        {
            // Unlike Authenticate, nothing here is caught, so a null env or a network failure
            // surfaces as an exception from the awaited task.
            var endpoint = new Uri(Constants.GenerateApiUrl(env.Trim()) + $"workers/reset-password");
            var entityData = new { email };
            var jsonData = JsonConvert.SerializeObject(entityData);

            var client = new HttpClient();
            var content = new StringContent(jsonData, Encoding.UTF8, "application/json");
            var formContent = await client.PostAsync(endpoint, content);

            // Only the HTTP status decides the result; the response body is never read.
            if (formContent.IsSuccessStatusCode)
            {
                return "success";
            }
            return "fail";
        }

        /// <summary>
        /// Check if user token if valid
        /// </summary>
        /// <returns></returns>
        public static bool IsActiveTokenValid()
        {
            var todayDate = DateTime.Today.Date;

            // Compares calendar days only, so a token expiring at any time today already counts as
            // invalid, while any expiry time tomorrow counts as valid.
            if (SxAppConfig.ActiveUser.TokenExpirationDate.Date <= todayDate)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Refresh token
        /// </summary>
        /// <returns></returns>
        public static async Task<string> RefreshToken()
        {
            // Uses the environment and token held in ActiveUser, so a signed-in user is required;
            // the current token goes out as a Bearer header on a GET.
            var endpoint = new Uri(Constants.GenerateApiUrl(SxAppConfig.ActiveUser.Environment) + $"workers/refresh-token");
            var token = SxAppConfig.ActiveUser.Token;

            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                var formContent = await client.GetAsync(endpoint);

                if (formContent.IsSuccessStatusCode)
                {
                    var stringResponse = await formContent.Content.ReadAsStringAsync();
                    var serializedResponse = JsonConvert.DeserializeObject<ResponseContent>(stringResponse);

                    using (SQLiteConnection database = new SQLiteConnection(SxAppConfig.DatabaseLocation))
                    {
                        // The stored row is found by the active email and environment; if it is
                        // absent, the method reports "fail" and ActiveUser keeps its old token
                        // even though the server replied with a new one.
                        UserModel usr = database.Table<UserModel>().Where(u => u.Email == SxAppConfig.ActiveUser.Email && u.Environment == SxAppConfig.ActiveUser.Environment).FirstOrDefault();
                        if(usr == null)
                        {
                            return "fail";
                        }

                        // Only token and expiry change; the stored name and manager flag are kept
                        // as they are.
                        usr.Token = serializedResponse.Token;
                        usr.TokenExpirationDate = serializedResponse.TokenExpirationDate;

                        database.Update(usr);
                        // ActiveUser is replaced with the updated row only after the database
                        // update has run.
                        SxAppConfig.ActiveUser = usr;
                        database.Close();
                    }

                    return "success";
                }

                return "fail";
            }
        }

        /// <summary>
        /// Get versions
        /// </summary>
        /// <returns></returns>
        public static async Task<VersionReadModel> GetVersion()
        {
            try
            {
                // Uses a fixed environment name instead of the active user's and sends no
                // Authorization header, so it can run before login.
                var endpoint = new Uri(Constants.GenerateApiUrl("commit100") + $"globals/versions");

                var client = new HttpClient();
                var formContent = await client.GetAsync(endpoint);

                if (formContent.IsSuccessStatusCode)
                {
                    var responseString = await formContent.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<VersionReadModel>(responseString);
                }

                // A non-success status and any exception both yield null, so callers must check
                // for null.
                return null;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Authorization here is just the manager flag stored at login; throws if no user is
        /// active.
        /// </summary>
        public static bool IsUserAuthorized()
        {
            return SxAppConfig.ActiveUser.IsManager;
        }
    }
}
