/*
 * Keeps the student's login session alive. The access and refresh tokens live in SecureStorage
 * under the keys "JWTACCToken" and "JWTREFToken", and the user's details live in
 * App.UserCredentials and as JSON in Preferences. GetValidToken is the main path: it returns the
 * stored access token while it is unexpired. Otherwise it calls Refreshtoken, stores the new pair
 * and credentials, and returns the new access token. If no token can be produced, it shows a
 * session-expired alert, clears the saved credentials, navigates to the login page and returns
 * "Invalid". The static alert flag is shared by every caller.
 */
using LorbeTo.Models.RequestModels.CommonModels;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;
using System.Text;

namespace LorbeTo.Helpers
{
    public class AuthHelper
    {

        public static string baseUrl = "https://portal-host.example/api/";
        /// <summary>
        /// Refreshtoken and LogoutByAPI append relative paths to this value, so it must keep its
        /// trailing slash.
        /// </summary>
        public static string baseUrlCustomer = "https://portal-host.example/api/v1/";
        public static string homeUrl = "https://portal-host.example/";

        // Static flag to track if the alert has already been shown
        private static bool _isSessionExpiredAlertShown = false;


        /// <summary>
        /// Posts the expired access token as the bearer and the refresh token in a JSON body. A
        /// non-success status does not throw, so the body is still parsed and its message is kept.
        /// Network failures and unparsable JSON are passed to HandleExceptionWeb.
        /// </summary>
        public static async Task<ResponseDTO<CustomerLoginResponseDTO>> Refreshtoken(string token, string refreshToken)
        {
            try
            {
                HttpClient client = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Post, baseUrlCustomer + "student/auth/refresh-token");
                request.Headers.Add("accept", "*/*");
                request.Headers.Add("Authorization", "Bearer " + token);
                var json = JsonConvert.SerializeObject(new RefreshTokenRequest()
                {
                    RefreshToken = refreshToken
                });
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                request.Content = content;
                var response = await client.SendAsync(request);

                string responseBody = await response.Content.ReadAsStringAsync();

                var result = JsonConvert.DeserializeObject<ResponseDTO<CustomerLoginResponseDTO>>(responseBody);
                // result is null when the body is empty or the JSON literal null; the failure DTO
                // then carries "An error occurred" and the HTTP status code.
                if (result != null && result.IsSuccess)
                {
                    return result;
                }
                else
                {
                    return new ResponseDTO<CustomerLoginResponseDTO>()
                    {
                        Result = null,
                        IsSuccess = false,
                        Message = result?.Message ?? "An error occurred",
                        ResponseCode = (int)response.StatusCode
                    };
                }
            }
            catch (Exception ex)
            {
                return CommonSettings.HandleExceptionWeb<CustomerLoginResponseDTO>(ex);
            }
        }

        /// <summary>
        /// step is only a marker: 10 means an exception was caught, which routes the caller to the
        /// session-expired handling after the try block.
        /// </summary>
        public static async Task<string> GetValidToken()
        {
            int step = 0;
            try
            {
                string tokenDetails = await SecureStorage.Default.GetAsync("JWTACCToken");
                if (tokenDetails != null)
                {
                    // ReadToken only parses the token and does not check its signature; a
                    // malformed string, such as the "EmptyToken" placeholder written by SetToken,
                    // throws and ends up in the catch.
                    var jwtToken = new JwtSecurityTokenHandler().ReadToken(tokenDetails) as JwtSecurityToken;
                    if (jwtToken != null)
                    {
                        // ValidTo is in UTC, so it is compared with UtcNow. For example, a token
                        // that expired at 10:00 UTC and is checked at 10:01 goes to the refresh
                        // branch.
                        if (jwtToken.ValidTo < DateTime.UtcNow)
                        {
                            string refreshToken = await SecureStorage.Default.GetAsync("JWTREFToken");
                            // An empty refresh token, or a failed refresh below, falls out of
                            // these nested ifs to the one-time alert logic.
                            if (!string.IsNullOrEmpty(refreshToken))
                            {
                                var apiResponse = await Refreshtoken(tokenDetails, refreshToken);
                                if (apiResponse.IsSuccess && apiResponse.Result != null)
                                {
                                    // Each key is removed before the new value is written, first
                                    // the access token and then the refresh token.
                                    string oldToken = await SecureStorage.Default.GetAsync("JWTACCToken");
                                    if (!string.IsNullOrEmpty(oldToken))
                                    {
                                        SecureStorage.Default.Remove("JWTACCToken");
                                    }
                                    await SecureStorage.Default.SetAsync("JWTACCToken", apiResponse.Result.AccessToken);
                                    string oldRefreshToken = await SecureStorage.Default.GetAsync("JWTREFToken");
                                    if (!string.IsNullOrEmpty(oldRefreshToken))
                                    {
                                        SecureStorage.Default.Remove("JWTREFToken");
                                    }
                                    await SecureStorage.Default.SetAsync("JWTREFToken", apiResponse.Result.RefreshToken);
                                    App.UserCredentials = apiResponse.Result;
                                    // ResetCredential writes the refreshed credentials to
                                    // Preferences, so they survive an app restart.
                                    await ResetCredential(apiResponse.Result);
                                    return apiResponse.Result.AccessToken;
                                }
                            }
                        }
                        else
                        {
                            // A valid token means a live session, so the next expiry is reported
                            // again.
                            _isSessionExpiredAlertShown = false;
                            return tokenDetails;
                        }
                    }
                }

                // Check the flag and execute the alert logic only once
                if (!_isSessionExpiredAlertShown)
                {
                    // The flag is set before dispatching so that concurrent callers that reach
                    // this point while the alert is pending do not queue a second alert and
                    // navigation; a valid token, as after the next login, sets it back to false.
                    _isSessionExpiredAlertShown = true; // Set the flag to true

                    // Alerts and navigation must run on the UI thread. Awaiting the dispatch makes
                    // this caller wait until the alert is dismissed and navigation has finished,
                    // and only then return "Invalid".
                    await Shell.Current.Dispatcher.DispatchAsync(async () =>
                    {
                        await LogoutForSessionExpired();
                    });
                }

            }
            catch (Exception)
            {
                step = 10;
            }

            // An exception thrown after the flag was set, including one from the first dispatch,
            // does not raise a second alert.
            if (step == 10 && !_isSessionExpiredAlertShown)
            {
                _isSessionExpiredAlertShown = true; // Set the flag to true

                await Shell.Current.Dispatcher.DispatchAsync(async () =>
                {
                    await LogoutForSessionExpired();
                });

                return "Invalid";

            }
            return "Invalid";
        }

        /// <summary>
        /// Replaces both the in-memory and the persisted credentials. Failures are shown to the
        /// user instead of being thrown.
        /// </summary>
        public static async Task ResetCredential(CustomerLoginResponseDTO userCredentials, bool restShell = true)
        {
            try
            {
                if (Preferences.ContainsKey("UserCredentials"))
                {
                    Preferences.Remove("UserCredentials");
                }
                var userJson = JsonConvert.SerializeObject(userCredentials);
                App.UserCredentials = userCredentials;
                Preferences.Set("UserCredentials", userJson);
            }
            catch (Exception exe)
            {
                await CommonSettings.HandleExceptionAndShow(exe, "CommonSettings", "Please try after sometime");
            }
        }

        /// <summary>
        /// Sends the stored token as it is, without refreshing it, or an empty bearer value if none
        /// is stored. Local tokens and preferences are left untouched.
        /// </summary>
        public static async Task<ResponseDTO<string>> LogoutByAPI()
        {
            try
            {
                // 获取当前 token
                var token = await GetToken();

                HttpClient client = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Post, baseUrlCustomer + "student/auth/logout");
                request.Headers.Add("accept", "*/*");
                request.Headers.Add("Authorization", "Bearer " + token);
                var response = await client.SendAsync(request);
                // Unlike Refreshtoken, a non-2xx response throws here, so its body is never parsed
                // and the caller gets the HandleExceptionWeb result.
                response.EnsureSuccessStatusCode();

                string responseBody = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<ResponseDTO<string>>(responseBody);
            }
            catch (Exception ex)
            {
                return CommonSettings.HandleExceptionWeb<String>(ex);
            }
        }

        /// <summary>
        /// The alert is awaited so that credentials are cleared and navigation happens only after
        /// the user taps OK.
        /// </summary>
        public static async Task LogoutForSessionExpired()
        {
            // Show the alert
            await Shell.Current.DisplayAlert("Session Expired", "Your login session has expired. Please log in again.", "OK");

            await RemoveDataAndNavigateToLogin();
        }

        /// <summary>
        /// Only the Preferences entry is cleared; the two SecureStorage tokens remain until they
        /// are removed separately.
        /// </summary>
        public static async Task RemoveDataAndNavigateToLogin()
        {
            try
            {
                // Clear stored preferences
                if (Preferences.ContainsKey("UserCredentials"))
                {
                    Preferences.Remove("UserCredentials");
                }

                // Navigate to the login page
                await Shell.Current.GoToAsync("//LoginPage");
            }
            catch (Exception ex)
            {
                await CommonSettings.HandleExceptionAndShow(ex, "CommonSettings", "Please try after sometime");
            }
        }

        /// <summary>
        /// Returns an empty string, never null, when no access token is stored.
        /// </summary>
        public static async Task<string> GetToken()
        {
            string tokenDetails = await SecureStorage.Default.GetAsync("JWTACCToken");
            if (tokenDetails != null)
            {
                return tokenDetails;
            }
            return "";
        }

        /// <summary>
        /// A null token is stored as the literal "EmptyToken". GetValidToken cannot parse it, so it
        /// takes the session-expired path.
        /// </summary>
        public static async Task SetToken(string? token)
        {
            await SecureStorage.Default.SetAsync("JWTACCToken", token ?? "EmptyToken");
        }

        /// <summary>
        /// Returns false when nothing is stored; otherwise it returns the result of
        /// SecureStorage.Remove.
        /// </summary>
        public static async Task<bool> RemoveToken()
        {
            string tokenDetails = await SecureStorage.Default.GetAsync("JWTACCToken");
            if (tokenDetails != null)
            {
                return SecureStorage.Default.Remove("JWTACCToken");
            }
            return false;
        }

        /// <summary>
        /// Same rule as GetToken, applied to the refresh-token key.
        /// </summary>
        public static async Task<string> GetRefreshToken()
        {
            string tokenDetails = await SecureStorage.Default.GetAsync("JWTREFToken");
            if (tokenDetails != null)
            {
                return tokenDetails;
            }
            return "";
        }

        public static async Task<bool> RemoveRefreshToken()
        {
            string tokenDetails = await SecureStorage.Default.GetAsync("JWTREFToken");
            if (tokenDetails != null)
            {
                return SecureStorage.Default.Remove("JWTREFToken");
            }
            return false;
        }

        /// <summary>
        /// A null refresh token becomes "EmptyToken", which is not empty. GetValidToken therefore
        /// still attempts a refresh with it.
        /// </summary>
        public static async Task SetRefreshToken(string? token)
        {
            await SecureStorage.Default.SetAsync("JWTREFToken", token ?? "EmptyToken");
        }
    }
}
