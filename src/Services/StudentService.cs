/*
 * Each public method builds a route under the configured BaseUrl, adding query values or a
 * multipart body, and hands it to SendAsync. SendAsync attaches a Bearer token from
 * CommonSettings.GetValidToken, sends the request and reads the reply into ResponseDTO. A reply
 * counts as success only when the HTTP status, the parsed body and its IsSuccess flag all agree.
 * Otherwise the server's message and the HTTP code are passed back.
 */
using LorbeTo.Helpers;
using LorbeTo.Models.RequestModels;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using LorbeTo.Services.IServices;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace LorbeTo.Services
{
    /// <summary>
    /// Wraps the student endpoints of the backend API: subscriptions, streaks and the profile.
    /// Every call is authenticated and returns a ResponseDTO instead of throwing.
    /// </summary>
    public class StudentService : IStudentService
    {
        /// <summary>
        /// Resolved once per instance from the app's static service provider, so
        /// MauiProgram.Services must be built before this class is created.
        /// </summary>
        private readonly IConfiguration _configuration = MauiProgram.Services.GetService<IConfiguration>();

        public Task<ResponseDTO<bool>> CheckCourseSubscription(int courseId)
        {
            return SendAsync<bool>(HttpMethod.Get, $"student/check-course-subscription?courseId={courseId}");
        }

        public Task<ResponseDTO<List<WeeklyStreakDTO>>> GetWeeklyStreakDataAsync(DateTime? startDate = null, string? pressedText = null)
        {
            // Optional values are added only when given, as the course filters do.
            var queryParams = new List<string>();
            if (startDate.HasValue)
                queryParams.Add("startDate=" + startDate.Value.ToString("yyyy-MM-dd"));
            if (!string.IsNullOrWhiteSpace(pressedText))
                queryParams.Add("pressedText=" + Uri.EscapeDataString(pressedText));
            // With only pressedText "next" the query is "?pressedText=next". With neither value it
            // is empty, so the route carries no question mark.
            string query = queryParams.Count > 0 ? "?" + string.Join("&", queryParams) : "";
            return SendAsync<List<WeeklyStreakDTO>>(HttpMethod.Get, "student/get-weekly-streak-data" + query);
        }

        public Task<ResponseDTO<string>> CreateNewDailyStreak()
        {
            return SendAsync<string>(HttpMethod.Post, "student/create-new-daily-streak");
        }

        public Task<ResponseDTO<UserBasicDetailsResponseDTO>> GetUserBasicDetails()
        {
            return SendAsync<UserBasicDetailsResponseDTO>(HttpMethod.Get, "student/get-user-basic-details");
        }

        public Task<ResponseDTO<List<StudentSubscriptionResponseDTO>>> GetStudentSubscriptionPlan()
        {
            return SendAsync<List<StudentSubscriptionResponseDTO>>(HttpMethod.Get, "student/get-student-subscription-plan");
        }

        public Task<ResponseDTO<ProfileDetailsResponseDTO>> GetUserProfileDetails()
        {
            return SendAsync<ProfileDetailsResponseDTO>(HttpMethod.Get, "student/get-user-profile-details");
        }

        public async Task<ResponseDTO<string>> UpdateStudentProfileResult(UpdateProfileRequestDTO requestDTO)
        {
            try
            {
                // The request carries the picked image, so it goes out as multipart form data.
                var content = await CommonSettings.ObjectToMultipartFormDataAsync(requestDTO);
                return await SendAsync<string>(HttpMethod.Post, "student/update-student-profile", content);
            }
            catch (Exception ex)
            {
                // Catches failures while building the form, which happen before SendAsync and its
                // own catch.
                return CommonSettings.HandleExceptionWeb<string>(ex);
            }
        }

        public Task<ResponseDTO<StreakCountDTO>> GetContinuosStreakCount()
        {
            return SendAsync<StreakCountDTO>(HttpMethod.Get, "student/get-continuous-streak-count");
        }

        private async Task<ResponseDTO<T>> SendAsync<T>(HttpMethod method, string route, HttpContent content = null)
        {
            try
            {
                var token = await CommonSettings.GetValidToken();
                // A missing BaseUrl leaves a relative address, which HttpClient rejects because it
                // has no base address. That throw lands in the catch below.
                var baseUrl = _configuration["BaseUrl"] ?? "";
                // A new client per call carries this call's token in its default headers.
                var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                var request = new HttpRequestMessage(method, baseUrl + route);
                request.Headers.Add("accept", "*/*");
                request.Content = content;

                var response = await client.SendAsync(request);
                var body = await response.Content.ReadAsStringAsync();
                // The body is parsed even on an error status so the server's message can be passed
                // on. An empty body gives null, and a body that is not JSON throws into the catch.
                var result = JsonConvert.DeserializeObject<ResponseDTO<T>>(body);

                if (response.IsSuccessStatusCode && result != null && result.IsSuccess)
                {
                    return result;
                }

                // A failure keeps the HTTP status, so a 200 reply whose IsSuccess is false comes
                // back with ResponseCode 200.
                return new ResponseDTO<T>
                {
                    Result = default,
                    IsSuccess = false,
                    Message = result?.Message ?? "An error occurred",
                    ResponseCode = (int)response.StatusCode
                };
            }
            catch (Exception ex)
            {
                return CommonSettings.HandleExceptionWeb<T>(ex);
            }
        }
    }
}
