/*
 * Fetches three lookup lists from the configured BaseUrl: countries as plain strings, and
 * categories and instructors as DTO lists. Each method sends an anonymous GET with no query
 * parameters on a new HttpClient, parses the body into the ResponseDTO it returns, and passes the
 * server's envelope through only when the HTTP status is 2xx and the envelope reports IsSuccess.
 * Other replies become a failure envelope that carries the server's message, or a fixed fallback,
 * and the HTTP status code, while exceptions are handed to CommonSettings.HandleExceptionWeb.
 */
using LorbeTo.Helpers;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using LorbeTo.Resources.Languages;
using LorbeTo.Services.IServices;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace LorbeTo.Services
{
    public class MasterService : IMasterService
    {
        /// <summary>
        /// Taken from MauiProgram.Services when the instance is created; if no IConfiguration is
        /// registered this is null, and each call then throws inside its try when it reads BaseUrl.
        /// </summary>
        private readonly IConfiguration _configuration = MauiProgram.Services.GetService<IConfiguration>();

        public async Task<ResponseDTO<List<string>>> GetAllCountries()
        {
            try
            {
                // The route is appended directly, so BaseUrl must end with a slash for the request
                // URL to be well formed.
                var baseUrl = _configuration["BaseUrl"];
                var client = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Get, $"{baseUrl}master/get-countries");
                request.Headers.Add("accept", "*/*");
                var response = await client.SendAsync(request);

                // The body is parsed even for non-2xx replies so the server's error Message can be
                // returned; content that is not JSON throws and is caught below.
                var content = await response.Content.ReadAsStringAsync();
                var apiResponse = JsonConvert.DeserializeObject<ResponseDTO<List<string>>>(content);

                // A 2xx reply whose envelope says IsSuccess false still counts as a failure and
                // falls through.
                if (response.IsSuccessStatusCode && apiResponse != null && apiResponse.IsSuccess)
                {
                    return apiResponse;
                }

                // Result is forced to null, and ResponseCode is the HTTP status rather than any
                // code inside the server's envelope.
                return new ResponseDTO<List<string>>
                {
                    Result = null,
                    IsSuccess = false,
                    Message = apiResponse?.Message ?? "An error occurred",
                    ResponseCode = (int)response.StatusCode
                };
            }
            catch (Exception ex)
            {
                // Failures in sending, reading or parsing end here.
                return CommonSettings.HandleExceptionWeb<List<string>>(ex);
            }
        }

        /// <summary>
        /// Same request and result rules as GetAllCountries, applied to the category list.
        /// </summary>
        public async Task<ResponseDTO<List<CategoryResponseDTO>>> GetAllCategories()
        {
            try
            {
                var baseUrl = _configuration["BaseUrl"];
                var client = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Get, $"{baseUrl}master/get-all-categories");
                request.Headers.Add("accept", "*/*");
                var response = await client.SendAsync(request);

                var content = await response.Content.ReadAsStringAsync();
                var apiResponse = JsonConvert.DeserializeObject<ResponseDTO<List<CategoryResponseDTO>>>(content);

                if (response.IsSuccessStatusCode && apiResponse != null && apiResponse.IsSuccess)
                {
                    return apiResponse;
                }

                return new ResponseDTO<List<CategoryResponseDTO>>
                {
                    Result = null,
                    IsSuccess = false,
                    Message = apiResponse?.Message ?? "An error occurred",
                    ResponseCode = (int)response.StatusCode
                };
            }
            catch (Exception ex)
            {
                return CommonSettings.HandleExceptionWeb<List<CategoryResponseDTO>>(ex);
            }
        }

        /// <summary>
        /// Same request and result rules as GetAllCountries, applied to the instructor list.
        /// </summary>
        public async Task<ResponseDTO<List<InstructorResponseDTO>>> GetAllInstructors()
        {
            try
            {
                var baseUrl = _configuration["BaseUrl"];
                var client = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Get, $"{baseUrl}master/get-all-instructors");
                request.Headers.Add("accept", "*/*");
                var response = await client.SendAsync(request);

                var content = await response.Content.ReadAsStringAsync();
                var apiResponse = JsonConvert.DeserializeObject<ResponseDTO<List<InstructorResponseDTO>>>(content);

                if (response.IsSuccessStatusCode && apiResponse != null && apiResponse.IsSuccess)
                {
                    return apiResponse;
                }

                return new ResponseDTO<List<InstructorResponseDTO>>
                {
                    Result = null,
                    IsSuccess = false,
                    Message = apiResponse?.Message ?? "An error occurred",
                    ResponseCode = (int)response.StatusCode
                };
            }
            catch (Exception ex)
            {
                return CommonSettings.HandleExceptionWeb<List<InstructorResponseDTO>>(ex);
            }
        }
    }
}
