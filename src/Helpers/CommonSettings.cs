using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using LorbeTo.Models.RequestModels.CommonModels;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using LorbeTo.Views.ErrorPages;
using FFImageLoading.Maui;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;

#if ANDROID
using Android.Content;
using Android.Views.InputMethods;
using AndroidX.Core.Content;
using Microsoft.Maui.ApplicationModel;
#endif

namespace LorbeTo.Helpers
{
    public class CommonSettings
    {
        public static string baseUrl = "https://api.example/api/";
        public static string baseUrlCustomer = "https://api.example/api/v1/";
        public static string homeUrl = "https://api.example/";
        public static string WebHostUrl = "https://web.example/";
        private static bool _isSessionExpiredAlertShown = false;


        public static async Task<APIResponse<ServerStatus>> GetServerStatus()
        {
            try
            {
                var client = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Get, baseUrlCustomer + "healthcheck/get-server-status");
                request.Headers.Add("accept", "*/*");
                var response = await client.SendAsync(request);
                response.EnsureSuccessStatusCode();
                APIResponse<ServerStatus> content = JsonConvert.DeserializeObject<APIResponse<ServerStatus>>(await response.Content.ReadAsStringAsync());
                return content;
            }
            catch (Exception ex)
            {                
                return HandleException<ServerStatus>(ex);
            }
        }

        public static async Task<APIResponse<VersionUpdates>> CheckVersion(string appVersion)
        {
            try
            {
                var client = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Get, baseUrlCustomer + "healthcheck/check-version?appVersion=" + appVersion);
                request.Headers.Add("accept", "*/*");
                var response = await client.SendAsync(request);
                response.EnsureSuccessStatusCode();
                APIResponse<VersionUpdates> content = JsonConvert.DeserializeObject<APIResponse<VersionUpdates>>(await response.Content.ReadAsStringAsync());
                return content;
            }
            catch (Exception ex)
            {
                return HandleException<VersionUpdates>(ex);
            }
        }
        public static async Task<APIResponse<VersionUpdates>> CheckVersioniOS(string appVersion)
        {
            try
            {
                var client = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Get, baseUrlCustomer + "healthcheck/check-ios-version?appVersion=" + appVersion);
                request.Headers.Add("accept", "*/*");
                var response = await client.SendAsync(request);
                response.EnsureSuccessStatusCode();
                APIResponse<VersionUpdates> content = JsonConvert.DeserializeObject<APIResponse<VersionUpdates>>(await response.Content.ReadAsStringAsync());
                return content;
            }
            catch (Exception ex)
            {
                return HandleException<VersionUpdates>(ex);
            }
        }
        
        public static async Task<APIResponse<string>> ActivateDeviceToken(string deviceToken)
        {
            try
            {
                string jwt =await AuthHelper.GetValidToken();
                var client = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Post, baseUrlCustomer + "notification/activate-device-token?deviceToken=" + deviceToken);
                request.Headers.Add("accept", "*/*");
                request.Headers.Add("Authorization", "Bearer " + jwt);
                var response = await client.SendAsync(request);
                response.EnsureSuccessStatusCode();
                APIResponse<string> content = JsonConvert.DeserializeObject<APIResponse<string>>(await response.Content.ReadAsStringAsync());
                return content;
            }
            catch (Exception ex)
            {
                return HandleException<string>(ex);
            }
        }
        public static async Task<APIResponse<string>> RemoveDeviceToken(string deviceToken)
        {
            try
            {
                string jwt = await AuthHelper.GetValidToken();
                var client = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Put, baseUrlCustomer + "notification/remove-device-token?deviceToken=" + deviceToken);
                request.Headers.Add("accept", "*/*");
                request.Headers.Add("Authorization", "Bearer " + jwt);
                var response = await client.SendAsync(request);
                response.EnsureSuccessStatusCode();
                APIResponse<string> content = JsonConvert.DeserializeObject<APIResponse<string>>(await response.Content.ReadAsStringAsync());
                return content;
            }
            catch (Exception ex)
            {
                return HandleException<string>(ex);
            }
        }

        public static async Task CaptureException(LogRequest logReq)
        {
            var httpClient = new HttpClient { BaseAddress = new Uri(baseUrlCustomer) };
            try
            {
                var response = await httpClient.PostAsJsonAsync("healthcheck/add-log", logReq);
                response.EnsureSuccessStatusCode();
                await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
            }
        }


        public static async Task<string> GetValidToken()
        {
            var tokenDetails = await SecureStorage.Default.GetAsync("JWTACCToken");
            if (tokenDetails != null)
            {
                var handler = new JwtSecurityTokenHandler();
                var token = handler.ReadToken(tokenDetails) as JwtSecurityToken;
                // A valid token means a live session, as after logging in again, so its expiry
                // is reported again.
                if (token.ValidTo >= DateTime.UtcNow) _isSessionExpiredAlertShown = false;
                if (token.ValidTo < DateTime.UtcNow && !_isSessionExpiredAlertShown)
                {
                    //Remove data and navigate to login.
                    _isSessionExpiredAlertShown = true;
                    await Shell.Current.Dispatcher.DispatchAsync(async () =>  await LogoutForSessionExpired());
                }
                return tokenDetails;
            }
            return "Invalid";
        }

        public static async Task LogoutForSessionExpired()
        {
            await Shell.Current.DisplayAlert("Session Expired", "Your login session has expired. Please log in again.", "OK");
            await Logout();
        }

        public static async Task Logout()
        {
            try
            {
                string devToken = "";
                if (Preferences.ContainsKey("DeviceToken"))
                {
                    devToken = Preferences.Get("DeviceToken", "");
                }
                _ = Task.Run(async () => { return await LogoutByAPI(devToken); });
                if (Preferences.ContainsKey("UserCredentials"))
                {
                    Preferences.Remove("UserCredentials");
                }
                await Shell.Current.Navigation.PopToRootAsync();
                await Shell.Current.GoToAsync("//LoginPage");
            }
            catch (Exception ex)
            {
                await HandleExceptionAndShow(ex, "CommonSettings", "Please try after sometime");
            }
        }

        public static async Task<APIResponse<string>> LogoutByAPI(string deviceToken)
        {
            try
            {
                string jwt = await GetValidToken();
                var client = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Post, baseUrlCustomer + "notification/remove-device-token?deviceToken=" + deviceToken);
                request.Headers.Add("accept", "*/*");
                request.Headers.Add("Authorization", "Bearer " + jwt);
                var response = await client.SendAsync(request);
                APIResponse<string> content = JsonConvert.DeserializeObject<APIResponse<string>>(await response.Content.ReadAsStringAsync());
                return content;
            }
            catch (Exception ex)
            {
                return HandleException<string>(ex);
            }
        }

        public static async Task<ResponseDTO<CourseDetailsResponseDTO>> GetCourseDetails(int courseId)
        {
            try
            {
                string jwt = await GetValidToken();
                var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", jwt);

                var url = $"{baseUrlCustomer}course/get-course-details?courseId={courseId}";
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.Add("accept", "*/*");

                var response = await client.SendAsync(request);
                var content = JsonConvert.DeserializeObject<ResponseDTO<CourseDetailsResponseDTO>>(await response.Content.ReadAsStringAsync());

                if (response.IsSuccessStatusCode && content != null && content.IsSuccess)
                {
                    return content;
                }
                else
                {
                    return new ResponseDTO<CourseDetailsResponseDTO>
                    {
                        Result = null,
                        IsSuccess = false,
                        Message = content?.Message ?? "An error occurred",
                        ResponseCode = (int)response.StatusCode
                    };
                }
            }
            catch (Exception ex)
            {
                return HandleExceptionWeb<CourseDetailsResponseDTO>(ex);
            }
        }

        public static async Task<ResponseDTO<bool>> CheckCourseSubscription(int courseId)
        {
            try
            {
                string jwt = await GetValidToken();
                var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", jwt);

                var url = $"{baseUrlCustomer}student/check-course-subscription?courseId={courseId}";
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.Add("accept", "*/*");

                var response = await client.SendAsync(request);
                var content = JsonConvert.DeserializeObject<ResponseDTO<bool>>(await response.Content.ReadAsStringAsync());

                if (response.IsSuccessStatusCode && content != null && content.IsSuccess)
                {
                    return content;
                }
                else
                {
                    return new ResponseDTO<bool>
                    {
                        Result = false,
                        IsSuccess = false,
                        Message = content?.Message ?? "An error occurred",
                        ResponseCode = (int)response.StatusCode
                    };
                }
            }
            catch (Exception ex)
            {
                return HandleExceptionWeb<bool>(ex);
            }
        }
        public static DateTime GetDateTime()
        {
            var timeZone = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");
            var indianTime = DateTimeOffset.UtcNow.ToOffset(timeZone.GetUtcOffset(DateTimeOffset.UtcNow));
            return indianTime.DateTime;
        }
        public static async Task<bool> ShowOptions(string message, string option1, string option2, string tiitle = "Info")
        {
            return await Shell.Current.DisplayAlert(tiitle, message, option1, option2);
        }
        public static MultipartFormDataContent ObjectToMultipartFormData(object obj)
        {
            MultipartFormDataContent content = new MultipartFormDataContent();
            PropertyInfo[] properties = obj.GetType().GetProperties();
            foreach (PropertyInfo property in properties)
            {
                object value = property.GetValue(obj);
                if (value != null) content.Add(new StringContent(value.ToString()), property.Name);
            }
            return content;
        }
        public static async void Close() 
        {
            if(Connectivity.Current.NetworkAccess == NetworkAccess.Internet) 
            {
                return;
            }
            await MakeSnackBarNotification("Please connect to Internet", "OK");
            // Checks again once the snackbar's three seconds are over.
            await Task.Delay(TimeSpan.FromSeconds(3));
            Close();
        }
        public static async Task MakeSnackBarNotification(string message = "Done", string actionButtonText = "OK")
        {
            var cancellationTokenSource = new CancellationTokenSource();
            var snackbarOptions = new SnackbarOptions
            {
                BackgroundColor = Colors.Black,
                TextColor = Colors.White,
                ActionButtonTextColor = Colors.White,
                CornerRadius = new CornerRadius(10),
                Font = Microsoft.Maui.Font.SystemFontOfSize(14),
                ActionButtonFont = Microsoft.Maui.Font.SystemFontOfSize(14)
            };
            var duration = TimeSpan.FromSeconds(3);
            var snackbar = Snackbar.Make(message, actionButtonText: actionButtonText, duration: duration, visualOptions: snackbarOptions);
            await snackbar.Show(cancellationTokenSource.Token);
        }
        public static async Task ShowAlert(string message, string tittle = "Info", string okBtnText = "Ok")
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                var mainPage = Application.Current?.MainPage;
                if (mainPage != null) await mainPage.DisplayAlert(tittle, message, okBtnText);
            });
        }
        public static async Task HideKeyboard()
        {
            try
            {
#if ANDROID
                var activity = Platform.CurrentActivity;
                if (activity?.CurrentFocus != null)
                {
                    var inputMethodManager = (InputMethodManager)activity.GetSystemService(Android.Content.Context.InputMethodService);
                    inputMethodManager?.HideSoftInputFromWindow(activity.CurrentFocus.WindowToken, HideSoftInputFlags.None);
                    activity.CurrentFocus.ClearFocus();
                }
#endif
            }
            catch (Exception)
            {
            }
            await Task.CompletedTask;
        }

        public static async Task HandleExceptionAndShow(Exception ex, string loc, string messageToShow = "Please try after sometime")
        {
            var exCode = HandleException<string>(ex).StatusCode;
            //snackbar message and log Request only if code is not 401.
            if (exCode != (int)System.Net.HttpStatusCode.Unauthorized)
            {
                await CommonSettings.CaptureException(new LogRequest { Exception = JsonConvert.SerializeObject(ex), loc = loc });
                await CommonSettings.MakeSnackBarNotification(messageToShow, "OK");
            }
            else
            {                
                // Session Expired Logging out..
                await AuthHelper.LogoutForSessionExpired();
            }
        }
        public static async Task HandleExceptionAndShowString(String ex, string loc, string messageToShow = "Please try after sometime")
        {
            await CommonSettings.CaptureException(new LogRequest { Exception = ex, loc = loc });
        }

        public static async Task HandleStatusAndShow(int statusCode, string statusMessage, string loc, string messageToShow = "Please try after sometime")
        {
            var notification = messageToShow;
            //snackbar message and log Request only if code is not 401.
            if (statusCode != (int)System.Net.HttpStatusCode.Unauthorized)
            {
                await CommonSettings.CaptureException(new LogRequest { loc = $"In {loc}       Code={statusCode}  Message={statusMessage}", Exception = statusMessage });
                if (statusCode == (int)System.Net.HttpStatusCode.Forbidden)
                {
                    notification = "You Don't have access to this action";
                }
                await CommonSettings.MakeSnackBarNotification(notification, "OK");
            }
            else
            {
                // Session Expired Logging out..
                await AuthHelper.RemoveDataAndNavigateToLogin();
            }
        }

        public static APIResponse<T> HandleException<T>(Exception ex)
        {
            if (ex is HttpRequestException httpException && httpException.StatusCode.HasValue)
            {
                // A specific exception with a status code
                return new APIResponse<T> { StatusCode = (int)httpException.StatusCode, StatusMessage = ex.Message, Data = default(T) };
            }
            else
            {
                // A general or unknown exception
                return new APIResponse<T> { StatusCode = 500, StatusMessage = ex.Message, Data = default(T) };
            }
        }

        public static ResponseDTO<T> HandleExceptionWeb<T>(Exception ex)
        {
            if (ex is HttpRequestException httpException && httpException.StatusCode.HasValue)
            {
                // A specific exception with a status code
                return new ResponseDTO<T> { ResponseCode = (int)httpException.StatusCode, Message = ex.Message, Result = default(T) };
            }
            else
            {
                // A general or unknown exception
                return new ResponseDTO<T> { ResponseCode = 500, Message = ex.Message, Result = default(T) };
            }
        }

        public static async Task<bool> CheckInternetAndShow()
        {
            var current = Connectivity.Current.NetworkAccess;
            if (current == NetworkAccess.Internet)
            {
                return true;
            }
            await Shell.Current.Navigation.PushAsync(new NoInternetPage());
            return false;
        }

        public static async Task<bool> CheckInternetAndAlert()
        {
            var current = Connectivity.Current.NetworkAccess;
            if (current == NetworkAccess.Internet)
            {
                return true;
            }
            await MakeSnackBarNotification("Please connect to internet", "OK");
            return false;
        }

        public static Color[] LoadPalette(params string[] values)
        {
            var colors = new Color[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                colors[i] = Color.FromArgb(values[i]);
            }
            return colors;
        }

        public static string GetMimeType(string fileName)
        {
            var mimeTypes = new Dictionary<string, string>
            {
                { ".png", "image/png" },
                { ".jpg", "image/jpeg" },
                { ".jpeg", "image/jpeg" },
                { ".gif", "image/gif" },
                { ".bmp", "image/bmp" },
                { ".pdf", "application/pdf" },
                { ".txt", "text/plain" },
                { ".doc", "application/msword" },
                { ".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            };

            var extension = Path.GetExtension(fileName).ToLowerInvariant();

            if (!mimeTypes.ContainsKey(extension))
            {
                return "application/octet-stream";
            }

            return mimeTypes[extension];
        }

        public static async Task<MultipartFormDataContent> ObjectToMultipartFormDataAsync(object obj)
        {
            var content = new MultipartFormDataContent();
            var properties = obj.GetType().GetProperties();

            foreach (var property in properties)
            {
                var value = property.GetValue(obj);

                if (value is FileResult fileResult)
                {
                    // Asynchronously open the file in a safe way
                    using (var stream = await fileResult.OpenReadAsync())
                    {
                        var fileName = fileResult.FileName;
                        using (var memoryStream = new MemoryStream())
                        {
                            await stream.CopyToAsync(memoryStream);
                            var contentType = GetMimeType(fileName) ?? "application/octet-stream";
                            var byteArrayContent = new ByteArrayContent(memoryStream.ToArray());
                            byteArrayContent.Headers.ContentType = new MediaTypeHeaderValue(contentType);
                            content.Add(byteArrayContent, property.Name, fileName);
                        }
                    }
                }
                else if (value is DateTime dateTimeValue)
                {
                    // Convert DateTime to a string format the server expects
                    content.Add(new StringContent(dateTimeValue.ToString("yyyy-MM-ddTHH:mm:ss.fff")), property.Name);
                }
                else if (value != null)
                {
                    // Handling other data types as strings.
                    content.Add(new StringContent(value.ToString()), property.Name);
                }
            }
            return content;
        }
    }
}
