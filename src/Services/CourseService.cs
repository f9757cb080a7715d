/*
 * Wraps the backend's course routes, turning each HTTP GET into a ResponseDTO envelope that
 * callers test through IsSuccess. Each method builds a URL from the configured BaseUrl, sends it
 * on a new HttpClient, reads the body whatever the status, and parses it with Newtonsoft.Json into
 * the same envelope type it returns. The server's envelope is passed through only for a 2xx status
 * with IsSuccess set; any other reply becomes a fresh failure envelope, and exceptions go to
 * CommonSettings.HandleExceptionWeb. The filtered catalogue search sends no token, while the
 * details, ongoing and last-viewed calls first await one from CommonSettings.GetValidToken.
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
    public class CourseService : ICourseService
    {
        /// <summary>
        /// Resolved once per instance from the static MauiProgram.Services provider, so that
        /// provider must be built before this service is created; if no IConfiguration is
        /// registered this stays null, and every later BaseUrl lookup throws inside the try and
        /// ends in the catch.
        /// </summary>
        private readonly IConfiguration _configuration = MauiProgram.Services.GetService<IConfiguration>();
        /// <summary>
        /// Searches the catalogue page by page; every parameter has a default, and null or
        /// whitespace filters are simply left out of the query.
        /// </summary>
        public async Task<ResponseDTO<List<AllCourseResponseDTO>>> GetAllCourseWithFilters(
            int pageNumber = 1,
            int pageSize = 20,
            string searchText = null,
            string sortBy = null,
            string categoryId = null,
            string instructorId = null,
            string subscriptionType = null)
        {
            try
            {
                // BaseUrl is joined straight to the route with no separator, so it must end with a
                // slash; a missing key interpolates as an empty string and leaves a relative URL,
                // which HttpClient cannot send without a BaseAddress, so the call ends in the
                // catch.
                var baseUrl = _configuration["BaseUrl"];
                var client = new HttpClient();

                // Paging is always sent, and the optional filters are appended after it in a fixed
                // order, each escaped with Uri.EscapeDataString; for example page 2, size 20 and
                // searchText "c# basics" give pageNumber=2&pageSize=20&searchText=c%23%20basics.
                var queryParams = new List<string>
            {
                $"pageNumber={pageNumber}",
                $"pageSize={pageSize}"
            };

                if (!string.IsNullOrWhiteSpace(subscriptionType))
                    queryParams.Add("subscriptionType=" + Uri.EscapeDataString(subscriptionType));

                if (!string.IsNullOrWhiteSpace(searchText))
                    queryParams.Add("searchText=" + Uri.EscapeDataString(searchText));

                if (!string.IsNullOrWhiteSpace(sortBy))
                    queryParams.Add("sortBy=" + Uri.EscapeDataString(sortBy));

                if (!string.IsNullOrWhiteSpace(categoryId))
                    queryParams.Add("categoryId=" + Uri.EscapeDataString(categoryId));

                if (!string.IsNullOrWhiteSpace(instructorId))
                    queryParams.Add("instructorId=" + Uri.EscapeDataString(instructorId));

                string queryString = string.Join("&", queryParams);
                string url = $"{baseUrl}course/get-all-courses-with-filters?{queryString}";

                var request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.Add("accept", "*/*");
                var response = await client.SendAsync(request);

                // The body is read and parsed before the status is checked so that an error reply
                // in the same envelope still yields its Message; content that is not valid JSON
                // makes DeserializeObject throw into the catch.
                var content = await response.Content.ReadAsStringAsync();
                var apiResponse = JsonConvert.DeserializeObject<ResponseDTO<List<AllCourseResponseDTO>>>(content);

                // All three tests are needed: a 2xx status alone does not mean the server accepted
                // the request, and a null parse result must not be dereferenced; a 200 reply whose
                // body says IsSuccess false and Message "X" falls through and returns Message "X"
                // with ResponseCode 200.
                if (response.IsSuccessStatusCode && apiResponse != null && apiResponse.IsSuccess)
                {
                    return apiResponse;
                }

                // The failure envelope drops any Result the server sent and uses the HTTP status
                // in place of the envelope's own code; when no server message exists the fixed
                // text "An error occurred" is used.
                return new ResponseDTO<List<AllCourseResponseDTO>>
                {
                    Result = null,
                    IsSuccess = false,
                    Message = apiResponse?.Message ?? "An error occurred",
                    ResponseCode = (int)response.StatusCode
                };
            }
            catch (Exception ex)
            {
                // Failures from the network, the body read or JSON parsing all land here and are
                // handed to CommonSettings.HandleExceptionWeb, typed for this method's result.
                return CommonSettings.HandleExceptionWeb<List<AllCourseResponseDTO>>(ex);
            }
        }
        /// <summary>
        /// Unlike the catalogue search this request carries a bearer token; because GetValidToken
        /// is awaited inside the try, a failure to get a token is reported through the catch like
        /// any other exception.
        /// </summary>
        public async Task<ResponseDTO<CourseDetailsResponseDTO>> GetCourseDetails(int courseId)
        {
            try
            {
                var token = await CommonSettings.GetValidToken();
                var baseUrl = _configuration["BaseUrl"] ?? "";
                var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                // courseId is an int, so it goes into the query without escaping.
                string url = $"{baseUrl}course/get-course-details?courseId={courseId}";
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.Add("accept", "*/*");

                var response = await client.SendAsync(request);
                var content = await response.Content.ReadAsStringAsync();
                var result = JsonConvert.DeserializeObject<ResponseDTO<CourseDetailsResponseDTO>>(content);

                if (response.IsSuccessStatusCode && result != null && result.IsSuccess)
                {
                    return result;
                }

                return new ResponseDTO<CourseDetailsResponseDTO>
                {
                    Result = null,
                    IsSuccess = false,
                    Message = result?.Message ?? "An error occurred",
                    ResponseCode = (int)response.StatusCode
                };
            }
            catch (Exception ex)
            {
                return CommonSettings.HandleExceptionWeb<CourseDetailsResponseDTO>(ex);
            }
        }
        /// <summary>
        /// count is always put in the query, so a call with no argument sends count=0 and leaves
        /// its meaning to the server.
        /// </summary>
        public async Task<ResponseDTO<List<OngoingCoursesResponseDTO>>> GetOngoingCourses(int count = 0)
        {
            try
            {
                var token = await CommonSettings.GetValidToken();
                var baseUrl = _configuration["BaseUrl"];
                var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                string url = $"{baseUrl}course/get-ongoing-courses?count={count}";
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.Add("accept", "*/*");
                var response = await client.SendAsync(request);

                var content = await response.Content.ReadAsStringAsync();
                var result = JsonConvert.DeserializeObject<ResponseDTO<List<OngoingCoursesResponseDTO>>>(content);

                if (response.IsSuccessStatusCode && result != null && result.IsSuccess)
                {
                    return result;
                }

                return new ResponseDTO<List<OngoingCoursesResponseDTO>>
                {
                    Result = null,
                    IsSuccess = false,
                    Message = result?.Message ?? "An error occurred",
                    ResponseCode = (int)response.StatusCode
                };
            }
            catch (Exception ex)
            {
                return CommonSettings.HandleExceptionWeb<List<OngoingCoursesResponseDTO>>(ex);
            }
        }
        /// <summary>
        /// Fetches the last-viewed details for one course id, using the same token, URL and result
        /// rules as GetCourseDetails.
        /// </summary>
        public async Task<ResponseDTO<CourseLastViewedDetailsResponseDTO>> GetCourseLastViewedDetails(int courseId)
        {
            try
            {
                var token = await CommonSettings.GetValidToken();
                var baseUrl = _configuration["BaseUrl"] ?? "";
                var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                string url = $"{baseUrl}course/get-course-last-viewed-details?courseId={courseId}";
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.Add("accept", "*/*");

                var response = await client.SendAsync(request);
                var content = await response.Content.ReadAsStringAsync();
                var result = JsonConvert.DeserializeObject<ResponseDTO<CourseLastViewedDetailsResponseDTO>>(content);

                if (response.IsSuccessStatusCode && result != null && result.IsSuccess)
                {
                    return result;
                }

                return new ResponseDTO<CourseLastViewedDetailsResponseDTO>
                {
                    Result = null,
                    IsSuccess = false,
                    Message = result?.Message ?? "An error occurred",
                    ResponseCode = (int)response.StatusCode
                };
            }
            catch (Exception ex)
            {
                return CommonSettings.HandleExceptionWeb<CourseLastViewedDetailsResponseDTO>(ex);
            }
        }
    }
}
