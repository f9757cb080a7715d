/*
 * Sends student authentication requests to a web API and turns each reply into a ResponseDTO that
 * the caller checks instead of catching exceptions. Each public method reads BaseUrl from
 * configuration, builds a POST to a route under it, sends it on a new HttpClient and deserializes
 * the body into a ResponseDTO of the expected result type. A reply is passed through only when the
 * HTTP status, the parse and the reply's own IsSuccess all agree; anything else becomes a failure
 * DTO, and thrown exceptions go to CommonSettings.HandleExceptionWeb.
 */
using LorbeTo.Helpers;
using LorbeTo.Models.RequestModels;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using LorbeTo.Services.IServices;

namespace LorbeTo.Services
{
    public class AuthService : IAuthService
    {
        #region Dependency Injections

        private readonly IConfiguration _configuration;

        #endregion

        #region Constructor

        public AuthService()
        {
            // Resolved from the app-wide service provider rather than injected, so
            // MauiProgram.Services must already be built when this class is constructed.
            _configuration = MauiProgram.Services.GetService<IConfiguration>();
        }

        #endregion

        #region Public Methods

        public async Task<ResponseDTO<CustomerLoginResponseDTO>> CustomerLoginRequest(string email, string password)
        {
            try
            {
                // Routes are added by plain concatenation, so BaseUrl must end with a slash: a
                // BaseUrl ending in api/ gives api/student/login.
                var baseUrl = _configuration["BaseUrl"];
                var client = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Post, baseUrl + "student/login");
                request.Headers.Add("accept", "*/*");

                var loginRequest = new StudentLoginRequestDTO()
                {
                    Email = email,
                    Password = password
                };
                var json = JsonConvert.SerializeObject(loginRequest);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                request.Content = content;

                var response = await client.SendAsync(request);
                string responseBody = await response.Content.ReadAsStringAsync();
                // An empty body deserializes to null and is handled below. A body that is not
                // valid JSON makes Newtonsoft throw, which lands in the catch block.
                ResponseDTO<CustomerLoginResponseDTO> aPIResponse = JsonConvert.DeserializeObject<ResponseDTO<CustomerLoginResponseDTO>>(responseBody);
                // All three checks must pass, so a 200 reply whose IsSuccess is false is still
                // reported as a failure and keeps the server's message.
                if (response.IsSuccessStatusCode && aPIResponse != null && aPIResponse.IsSuccess)
                {
                    return aPIResponse;
                }
                else
                {
                    // Uses the server's Message when one was parsed and a generic text otherwise,
                    // and records the real HTTP status. For example, a 401 whose body carries the
                    // message Invalid credentials comes back with ResponseCode 401 and that text.
                    return new()
                    {
                        Result = null,
                        IsSuccess = false,
                        Message = aPIResponse?.Message ?? "An error occurred",
                        ResponseCode = (int)response.StatusCode
                    };
                }
            }
            catch (Exception ex)
            {
                return CommonSettings.HandleExceptionWeb<CustomerLoginResponseDTO>(ex);
            }
        }

        public async Task<ResponseDTO<string>> RegisterNewStudent(StudentRegistrationRequestDTO requestDTO)
        {
            try
            {
                var baseUrl = _configuration["BaseUrl"];
                var client = new HttpClient();
                var request = new HttpRequestMessage(HttpMethod.Post, baseUrl + "student/register");
                request.Headers.Add("accept", "*/*");
                // The caller's DTO is serialized as-is, so its serialized property names are
                // exactly what the register route receives.
                var json = JsonConvert.SerializeObject(requestDTO);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                request.Content = content;

                var response = await client.SendAsync(request);
                string responseBody = await response.Content.ReadAsStringAsync();
                ResponseDTO<string> aPIResponse = JsonConvert.DeserializeObject<ResponseDTO<string>>(responseBody);
                if (response.IsSuccessStatusCode && aPIResponse != null && aPIResponse.IsSuccess)
                {
                    return aPIResponse;
                }
                else
                {
                    return new()
                    {
                        Result = null,
                        IsSuccess = false,
                        Message = aPIResponse?.Message ?? "An error occurred",
                        ResponseCode = (int)response.StatusCode
                    };
                }
            }
            catch (Exception ex)
            {
                return CommonSettings.HandleExceptionWeb<string>(ex);
            }
        }

        public async Task<ResponseDTO<string>> SendPasswordResetLink(string email)
        {
            try
            {
                var baseUrl = _configuration["BaseUrl"];
                var client = new HttpClient();
                // The email is escaped because it goes in the query string: a + in an address
                // becomes %2B instead of being read as a space. A null email makes
                // EscapeDataString throw, and the catch turns that into an error result.
                string encodedEmail = Uri.EscapeDataString(email);
                // Unlike the other two calls, this POST has no body; the query string carries the
                // only input.
                var request = new HttpRequestMessage(HttpMethod.Post, baseUrl + "student/send-password-reset-link?email=" + encodedEmail);
                request.Headers.Add("accept", "*/*");

                var response = await client.SendAsync(request);
                string responseBody = await response.Content.ReadAsStringAsync();
                ResponseDTO<string> aPIResponse = JsonConvert.DeserializeObject<ResponseDTO<string>>(responseBody);
                if (response.IsSuccessStatusCode && aPIResponse != null && aPIResponse.IsSuccess)
                {
                    return aPIResponse;
                }
                else
                {
                    return new()
                    {
                        Result = null,
                        IsSuccess = false,
                        Message = aPIResponse?.Message ?? "An error occurred",
                        ResponseCode = (int)response.StatusCode
                    };
                }
            }
            catch (Exception ex)
            {
                return CommonSettings.HandleExceptionWeb<string>(ex);
            }
        }

        #endregion
    }
}
