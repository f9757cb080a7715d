/*
 * Calls the backend's notification routes to get the unread count, read a paged and optionally
 * filtered list, and mark one or all notifications as read. Every call first awaits
 * CommonSettings.GetValidToken and sends the token as a bearer header on a new HttpClient; the two
 * reads use GET, and the two updates use POST with no body. Each reply is parsed into the
 * ResponseDTO type the method returns and passed through only for a 2xx status with IsSuccess set.
 * Otherwise a failure envelope with the server's message or a fallback and the HTTP status is
 * built, and exceptions go to CommonSettings.HandleExceptionWeb.
 */
using LorbeTo.Helpers;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using LorbeTo.Services.IServices;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace LorbeTo.Services
{
    public class NotificationService : INotificationService
    {
        /// <summary>
        /// Resolved from MauiProgram.Services when the instance is built; a null here makes every
        /// call fail inside its try on the BaseUrl lookup.
        /// </summary>
        private readonly IConfiguration _configuration = MauiProgram.Services.GetService<IConfiguration>();

        /// <summary>
        /// The count is a value type, so a failed call still carries a Result of 0; only IsSuccess
        /// tells a failure apart from having no unread notifications.
        /// </summary>
        public async Task<ResponseDTO<int>> GetUnreadNotificationCount()
        {
            try
            {
                // The token is fetched inside the try, so a failure to get one comes back through
                // HandleExceptionWeb like a network error.
                var token = await CommonSettings.GetValidToken();
                var baseUrl = _configuration["BaseUrl"];
                var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                string url = $"{baseUrl}notification/get-unread-notification-count";
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.Add("accept", "*/*");

                var response = await client.SendAsync(request);

                var content = await response.Content.ReadAsStringAsync();
                // The body is parsed before the status check so an error reply's Message survives;
                // content that is not JSON throws into the catch.
                var result = JsonConvert.DeserializeObject<ResponseDTO<int>>(content);

                if (response.IsSuccessStatusCode && result != null && result.IsSuccess)
                {
                    return result;
                }

                // ResponseCode carries the HTTP status, so a 200 reply with IsSuccess false is
                // reported with code 200 and Result 0.
                return new ResponseDTO<int>
                {
                    Result = 0,
                    IsSuccess = false,
                    Message = result?.Message ?? "An error occurred",
                    ResponseCode = (int)response.StatusCode
                };
            }
            catch (Exception ex)
            {
                return CommonSettings.HandleExceptionWeb<int>(ex);
            }
        }

        /// <summary>
        /// pageSize comes before pageNumber in both the parameters and the query; for example
        /// pageSize 10, pageNumber 2 and isRead "false" give
        /// ?pageSize=10&amp;pageNumber=2&amp;isRead=false.
        /// </summary>
        public async Task<ResponseDTO<List<NotificationDto>>> GetNotificationInfoByFilters(int pageSize, int pageNumber, string isRead = null)
        {
            try
            {
                var token = await CommonSettings.GetValidToken();
                var baseUrl = _configuration["BaseUrl"];
                var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                string url = $"{baseUrl}notification/get-notification-info-by-filters?pageSize={pageSize}&pageNumber={pageNumber}";
                // isRead is a string passed through as given, escaped, and left out entirely when
                // null or whitespace.
                if (!string.IsNullOrWhiteSpace(isRead))
                    url += "&isRead=" + Uri.EscapeDataString(isRead);
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.Add("accept", "*/*");

                var response = await client.SendAsync(request);

                var content = await response.Content.ReadAsStringAsync();
                var result = JsonConvert.DeserializeObject<ResponseDTO<List<NotificationDto>>>(content);

                if (response.IsSuccessStatusCode && result != null && result.IsSuccess)
                {
                    return result;
                }

                return new ResponseDTO<List<NotificationDto>>
                {
                    Result = null,
                    IsSuccess = false,
                    Message = result?.Message ?? "An error occurred",
                    ResponseCode = (int)response.StatusCode
                };
            }
            catch (Exception ex)
            {
                return CommonSettings.HandleExceptionWeb<List<NotificationDto>>(ex);
            }
        }

        /// <summary>
        /// Marks one notification by id with a POST that carries the id in the query string and no
        /// request body.
        /// </summary>
        public async Task<ResponseDTO<bool>> MarkAsRead(int notificationId)
        {
            try
            {
                var token = await CommonSettings.GetValidToken();
                var baseUrl = _configuration["BaseUrl"];
                var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                string url = $"{baseUrl}notification/mark-as-read?notificationId={notificationId}";
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Headers.Add("accept", "*/*");

                var response = await client.SendAsync(request);

                var content = await response.Content.ReadAsStringAsync();
                var result = JsonConvert.DeserializeObject<ResponseDTO<bool>>(content);

                if (response.IsSuccessStatusCode && result != null && result.IsSuccess)
                {
                    return result;
                }

                // On failure Result is false, the same as the bool default, so callers must use
                // IsSuccess rather than Result to know whether the change was accepted.
                return new ResponseDTO<bool>
                {
                    Result = false,
                    IsSuccess = false,
                    Message = result?.Message ?? "An error occurred",
                    ResponseCode = (int)response.StatusCode
                };
            }
            catch (Exception ex)
            {
                return CommonSettings.HandleExceptionWeb<bool>(ex);
            }
        }

        /// <summary>
        /// Sends a bodiless POST to the mark-all route with no id, and handles the reply exactly as
        /// MarkAsRead does.
        /// </summary>
        public async Task<ResponseDTO<bool>> MarkAllAsRead()
        {
            try
            {
                var token = await CommonSettings.GetValidToken();
                var baseUrl = _configuration["BaseUrl"];
                var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                string url = $"{baseUrl}notification/mark-all-as-read";
                var request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Headers.Add("accept", "*/*");

                var response = await client.SendAsync(request);

                var content = await response.Content.ReadAsStringAsync();
                var result = JsonConvert.DeserializeObject<ResponseDTO<bool>>(content);

                if (response.IsSuccessStatusCode && result != null && result.IsSuccess)
                {
                    return result;
                }

                // As in MarkAsRead, Result false with the HTTP status as ResponseCode marks a
                // reply that was not a 2xx with IsSuccess set.
                return new ResponseDTO<bool>
                {
                    Result = false,
                    IsSuccess = false,
                    Message = result?.Message ?? "An error occurred",
                    ResponseCode = (int)response.StatusCode
                };
            }
            catch (Exception ex)
            {
                return CommonSettings.HandleExceptionWeb<bool>(ex);
            }
        }
    }
}
