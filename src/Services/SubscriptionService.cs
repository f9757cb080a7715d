/*
 * Calls the server's subscription and payment endpoints over HTTP and wraps each reply in a
 * ResponseDTO. Every method follows one path: fetch a token with CommonSettings.GetValidToken,
 * build an absolute URL from the configured BaseUrl, send with a fresh HttpClient, read the body
 * as a string and deserialize it with Newtonsoft.Json. A reply counts as success only when the
 * status is 2xx and the body parses to a model whose IsSuccess is true; any other reply becomes a
 * failure DTO with the server's message and the HTTP status code, and thrown exceptions go to
 * CommonSettings.HandleExceptionWeb. The two InstaMojo status methods send their data as query
 * parameters instead of a JSON body.
 */
using System.Net.Http.Headers;
using LorbeTo.Helpers;
using LorbeTo.Models.RequestModels;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using LorbeTo.Services.IServices;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Web;

namespace LorbeTo.Services
{
    public class SubscriptionService : ISubscriptionService
    {
        /// <summary>
        /// Used only for the BaseUrl key, on which every request URL is built.
        /// </summary>
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Resolves IConfiguration from the static MauiProgram.Services provider, so that provider
        /// must be built before this service is constructed; nothing is injected through the
        /// constructor.
        /// </summary>
        public SubscriptionService()
        {
            _configuration = MauiProgram.Services.GetService<IConfiguration>();
        }

        /// <summary>
        /// Fetches the subscription plan list. A 200 reply whose envelope has IsSuccess true is
        /// returned as parsed; a 200 with IsSuccess false, or any 4xx/5xx, yields a failure DTO
        /// with Result null; a body that is not JSON throws while parsing and lands in the catch.
        /// </summary>
        public async Task<ResponseDTO<List<SubscriptionResponseDTO>>> GetAllSubscriptionPlans()
        {
            try
            {
                // Fetched inside the try, so a failure while getting the token is caught and
                // returned like any other error.
                var token = await CommonSettings.GetValidToken();
                // URLs are formed by plain concatenation, so BaseUrl must end with a slash: a
                // value ending in "api/" gives "api/master/get-all-subscription-plans", while one
                // ending in "api" gives "apimaster/get-all-subscription-plans".
                var baseUrl = _configuration["BaseUrl"];
                // A new client per call; the Authorization header set on it applies to the single
                // request it sends.
                var httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var url = $"{baseUrl}master/get-all-subscription-plans";

                var httpRequest = new HttpRequestMessage(HttpMethod.Get, url);
                httpRequest.Headers.Add("accept", "*/*");

                // SendAsync does not throw for error statuses, so the status is checked
                // afterwards; network failures and timeouts do throw and end in the catch.
                var response = await httpClient.SendAsync(httpRequest);
                var content = await response.Content.ReadAsStringAsync();
                // The body is parsed before the status check so that an error reply can still
                // supply its Message to the failure DTO.
                var responseModel = JsonConvert.DeserializeObject<ResponseDTO<List<SubscriptionResponseDTO>>>(content);

                // All three must hold: a 2xx status is not enough if the envelope failed to parse
                // or reports IsSuccess false.
                if (response.IsSuccessStatusCode && responseModel != null && responseModel.IsSuccess)
                {
                    return responseModel;
                }

                // Example: a 401 reply whose envelope carries Message "Token expired" gives
                // IsSuccess false, ResponseCode 401 and that message; if the body parsed to null,
                // Message falls back to "An error occurred". The HTTP status, not any code in the
                // envelope, becomes ResponseCode.
                return new ResponseDTO<List<SubscriptionResponseDTO>>
                {
                    Result = null,
                    IsSuccess = false,
                    Message = responseModel?.Message ?? "An error occurred",
                    ResponseCode = (int)response.StatusCode
                };
            }
            catch (Exception ex)
            {
                // Any exception above, including a malformed body, is passed to
                // CommonSettings.HandleExceptionWeb and its result returned in the method's
                // declared type.
                return CommonSettings.HandleExceptionWeb<List<SubscriptionResponseDTO>>(ex);
            }
        }

        /// <summary>
        /// Same flow as GetAllSubscriptionPlans against the home plans endpoint, parsed into
        /// HomeSubscriptionResponseDTO items.
        /// </summary>
        public async Task<ResponseDTO<List<HomeSubscriptionResponseDTO>>> GetAllHomeSubscriptionPlans()
        {
            try
            {
                var token = await CommonSettings.GetValidToken();
                var baseUrl = _configuration["BaseUrl"];
                var httpClient = new HttpClient();
                var url = $"{baseUrl}master/get-all-home-subscription-plans";

                var httpRequest = new HttpRequestMessage(HttpMethod.Get, url);
                httpRequest.Headers.Add("accept", "*/*");

                var response = await httpClient.SendAsync(httpRequest);
                var content = await response.Content.ReadAsStringAsync();
                var responseModel = JsonConvert.DeserializeObject<ResponseDTO<List<HomeSubscriptionResponseDTO>>>(content);

                if (response.IsSuccessStatusCode && responseModel != null && responseModel.IsSuccess)
                {
                    return responseModel;
                }

                return new ResponseDTO<List<HomeSubscriptionResponseDTO>>
                {
                    Result = null,
                    IsSuccess = false,
                    Message = responseModel?.Message ?? "An error occurred",
                    ResponseCode = (int)response.StatusCode
                };
            }
            catch (Exception ex)
            {
                return CommonSettings.HandleExceptionWeb<List<HomeSubscriptionResponseDTO>>(ex);
            }
        }

        /// <summary>
        /// Same flow against the available-coupons endpoint, with each item parsed into a
        /// CouponResponseDTO.
        /// </summary>
        public async Task<ResponseDTO<List<CouponResponseDTO>>> GetAllAvailableCoupons()
        {
            try
            {
                var token = await CommonSettings.GetValidToken();
                var baseUrl = _configuration["BaseUrl"];
                var httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var url = $"{baseUrl}master/get-all-available-coupons";

                var httpRequest = new HttpRequestMessage(HttpMethod.Get, url);
                httpRequest.Headers.Add("accept", "*/*");

                var response = await httpClient.SendAsync(httpRequest);
                var content = await response.Content.ReadAsStringAsync();
                var responseModel = JsonConvert.DeserializeObject<ResponseDTO<List<CouponResponseDTO>>>(content);

                if (response.IsSuccessStatusCode && responseModel != null && responseModel.IsSuccess)
                {
                    return responseModel;
                }

                return new ResponseDTO<List<CouponResponseDTO>>
                {
                    Result = null,
                    IsSuccess = false,
                    Message = responseModel?.Message ?? "An error occurred",
                    ResponseCode = (int)response.StatusCode
                };
            }
            catch (Exception ex)
            {
                return CommonSettings.HandleExceptionWeb<List<CouponResponseDTO>>(ex);
            }
        }

        /// <summary>
        /// Posts the subscription request as JSON to create an order; on success the result holds
        /// the order ids, buyer details and total.
        /// </summary>
        public async Task<ResponseDTO<CreatedOrderResponseDTO>> CreateOrderWithPaymentRequest(SubscriptionRequestDTO requestDTO)
        {
            try
            {
                var baseUrl = _configuration["BaseUrl"];
                var token = await CommonSettings.GetValidToken();
                var httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var httpRequest = new HttpRequestMessage(HttpMethod.Post, $"{baseUrl}student/create-order-with-payment-request");
                httpRequest.Headers.Add("accept", "*/*");
                // Newtonsoft serializes requestDTO with default settings, so property names go out
                // as declared unless the DTO's attributes rename them; the body is UTF-8 with
                // content type application/json.
                var content = new StringContent(JsonConvert.SerializeObject(requestDTO), Encoding.UTF8, "application/json");
                httpRequest.Content = content;

                var response = await httpClient.SendAsync(httpRequest);
                var responseContent = await response.Content.ReadAsStringAsync();
                var responseModel = JsonConvert.DeserializeObject<ResponseDTO<CreatedOrderResponseDTO>>(responseContent);

                if (response.IsSuccessStatusCode && responseModel != null && responseModel.IsSuccess)
                {
                    return responseModel;
                }

                return new ResponseDTO<CreatedOrderResponseDTO>
                {
                    Result = null,
                    IsSuccess = false,
                    Message = responseModel?.Message ?? "An error occurred",
                    ResponseCode = (int)response.StatusCode
                };
            }
            catch (Exception ex)
            {
                return CommonSettings.HandleExceptionWeb<CreatedOrderResponseDTO>(ex);
            }
        }

        /// <summary>
        /// Same POST pattern as CreateOrderWithPaymentRequest, sent to the InstaMojo order endpoint
        /// and parsed into an InstaMojoOrderResponse.
        /// </summary>
        public async Task<ResponseDTO<InstaMojoOrderResponse>> CreateOrderAndInstaMojoPaymentRequest(SubscriptionRequestDTO requestDTO)
        {
            try
            {
                var baseUrl = _configuration["BaseUrl"];
                var token = await CommonSettings.GetValidToken();
                var httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var httpRequest = new HttpRequestMessage(HttpMethod.Post, $"{baseUrl}student/create-order-and-instamojo-payment-request");
                httpRequest.Headers.Add("accept", "*/*");
                var content = new StringContent(JsonConvert.SerializeObject(requestDTO), Encoding.UTF8, "application/json");
                httpRequest.Content = content;

                var response = await httpClient.SendAsync(httpRequest);
                var responseContent = await response.Content.ReadAsStringAsync();
                var responseModel = JsonConvert.DeserializeObject<ResponseDTO<InstaMojoOrderResponse>>(responseContent);

                if (response.IsSuccessStatusCode && responseModel != null && responseModel.IsSuccess)
                {
                    return responseModel;
                }

                return new ResponseDTO<InstaMojoOrderResponse>
                {
                    Result = default,
                    IsSuccess = false,
                    Message = responseModel?.Message ?? "An error occurred",
                    ResponseCode = (int)response.StatusCode
                };
            }
            catch (Exception ex)
            {
                return CommonSettings.HandleExceptionWeb<InstaMojoOrderResponse>(ex);
            }
        }

        /// <summary>
        /// Posts an OrderStatusChangeRequest as a JSON body and returns the resulting
        /// PaymentStatusResponse; the InstaMojo variants below put their fields in the query string
        /// instead.
        /// </summary>
        public async Task<ResponseDTO<PaymentStatusResponse>> UpdateOrderPaymentStatus(OrderStatusChangeRequest requestDTO)
        {
            try
            {
                var baseUrl = _configuration["BaseUrl"];
                var token = await CommonSettings.GetValidToken();
                var httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var httpRequest = new HttpRequestMessage(HttpMethod.Post, $"{baseUrl}student/update-order-payment-status");
                httpRequest.Headers.Add("accept", "*/*");
                var content = new StringContent(JsonConvert.SerializeObject(requestDTO), Encoding.UTF8, "application/json");
                httpRequest.Content = content;

                var response = await httpClient.SendAsync(httpRequest);
                var responseContent = await response.Content.ReadAsStringAsync();
                var responseModel = JsonConvert.DeserializeObject<ResponseDTO<PaymentStatusResponse>>(responseContent);

                if (response.IsSuccessStatusCode && responseModel != null && responseModel.IsSuccess)
                {
                    return responseModel;
                }

                return new ResponseDTO<PaymentStatusResponse>
                {
                    Result = null,
                    IsSuccess = false,
                    Message = responseModel?.Message ?? "An error occurred",
                    ResponseCode = (int)response.StatusCode
                };
            }
            catch (Exception ex)
            {
                return CommonSettings.HandleExceptionWeb<PaymentStatusResponse>(ex);
            }
        }

        /// <summary>
        /// Renewal counterpart of CreateOrderAndInstaMojoPaymentRequest, posting a
        /// RenewalSubscriptionRequestDTO to the renewal endpoint.
        /// </summary>
        public async Task<ResponseDTO<InstaMojoOrderResponse>> CreateRenewalOrderAndInstaMojoPaymentRequest(RenewalSubscriptionRequestDTO requestDTO)
        {
            try
            {
                var baseUrl = _configuration["BaseUrl"];
                var token = await CommonSettings.GetValidToken();
                var httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var httpRequest = new HttpRequestMessage(HttpMethod.Post, $"{baseUrl}student/create-renewal-order-and-instamojo-payment-request");
                httpRequest.Headers.Add("accept", "*/*");
                var content = new StringContent(JsonConvert.SerializeObject(requestDTO), Encoding.UTF8, "application/json");
                httpRequest.Content = content;

                var response = await httpClient.SendAsync(httpRequest);
                var responseContent = await response.Content.ReadAsStringAsync();
                var responseModel = JsonConvert.DeserializeObject<ResponseDTO<InstaMojoOrderResponse>>(responseContent);

                if (response.IsSuccessStatusCode && responseModel != null && responseModel.IsSuccess)
                {
                    return responseModel;
                }

                return new ResponseDTO<InstaMojoOrderResponse>
                {
                    Result = null,
                    IsSuccess = false,
                    Message = responseModel?.Message ?? "An error occurred",
                    ResponseCode = (int)response.StatusCode
                };
            }
            catch (Exception ex)
            {
                return CommonSettings.HandleExceptionWeb<InstaMojoOrderResponse>(ex);
            }
        }

        /// <summary>
        /// order_id is always sent; the other three parameters are optional and default to null.
        /// </summary>
        public async Task<ResponseDTO<PaymentStatusResponse>> UpdateOrderPaymentStatusByInstaMojo(
            string order_id,
            string payment_id = null,
            string payment_status = null,
            string payment_request_id = null)
        {
            try
            {
                var token = await CommonSettings.GetValidToken();
                var baseUrl = _configuration["BaseUrl"];
                var httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                var uriBuilder = new UriBuilder($"{baseUrl}student/update-order-payment");
                // ParseQueryString(string.Empty) yields an empty collection whose ToString
                // URL-encodes each key and value and joins the pairs with '&'.
                var query = HttpUtility.ParseQueryString(string.Empty);
                query["order_id"] = order_id;

                // Null, empty or whitespace-only values are left out entirely rather than sent as
                // empty parameters.
                if (!string.IsNullOrWhiteSpace(payment_id))
                    query["payment_id"] = payment_id;

                if (!string.IsNullOrWhiteSpace(payment_status))
                    query["payment_status"] = payment_status;

                if (!string.IsNullOrWhiteSpace(payment_request_id))
                    query["payment_request_id"] = payment_request_id;

                // Example: order_id "42", payment_id "P1" and payment_status "Credit" with no
                // request id give the query order_id=42&payment_id=P1&payment_status=Credit after
                // "student/update-order-payment?".
                uriBuilder.Query = query.ToString();
                var url = uriBuilder.ToString();

                // POST with no body: every value travels in the query string built above.
                var httpRequest = new HttpRequestMessage(HttpMethod.Post, url);
                httpRequest.Headers.Add("accept", "*/*");

                var response = await httpClient.SendAsync(httpRequest);
                var responseContent = await response.Content.ReadAsStringAsync();
                var responseModel = JsonConvert.DeserializeObject<ResponseDTO<PaymentStatusResponse>>(responseContent);

                if (response.IsSuccessStatusCode && responseModel != null && responseModel.IsSuccess)
                {
                    return responseModel;
                }

                return new ResponseDTO<PaymentStatusResponse>
                {
                    Result = null,
                    IsSuccess = false,
                    Message = responseModel?.Message ?? "An error occurred",
                    ResponseCode = (int)response.StatusCode
                };
            }
            catch (Exception ex)
            {
                return CommonSettings.HandleExceptionWeb<PaymentStatusResponse>(ex);
            }
        }

        /// <summary>
        /// Renewal variant of UpdateOrderPaymentStatusByInstaMojo: order_id and esub_guid are both
        /// always sent, the other three stay optional and are skipped when blank.
        /// </summary>
        public async Task<ResponseDTO<PaymentStatusResponse>> UpdateRenewalOrderPaymentStatusByInstaMojo(
            string order_id,
            string esub_guid,
            string payment_id = null,
            string payment_status = null,
            string payment_request_id = null)
        {
            try
            {
                var token = await CommonSettings.GetValidToken();
                var baseUrl = _configuration["BaseUrl"];
                var httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                // Same query building as above, but against the renewal payment path, with
                // esub_guid added right after order_id.
                var uriBuilder = new UriBuilder($"{baseUrl}student/update-renewal-payment");
                var query = HttpUtility.ParseQueryString(string.Empty);
                query["order_id"] = order_id;
                query["esub_guid"] = esub_guid;

                if (!string.IsNullOrWhiteSpace(payment_id))
                    query["payment_id"] = payment_id;

                if (!string.IsNullOrWhiteSpace(payment_status))
                    query["payment_status"] = payment_status;

                if (!string.IsNullOrWhiteSpace(payment_request_id))
                    query["payment_request_id"] = payment_request_id;

                uriBuilder.Query = query.ToString();
                var url = uriBuilder.ToString();

                var httpRequest = new HttpRequestMessage(HttpMethod.Post, url);
                httpRequest.Headers.Add("accept", "*/*");

                var response = await httpClient.SendAsync(httpRequest);
                var responseContent = await response.Content.ReadAsStringAsync();
                var responseModel = JsonConvert.DeserializeObject<ResponseDTO<PaymentStatusResponse>>(responseContent);

                // Same rule as every other method: a 2xx status plus a parsed envelope with
                // IsSuccess true is returned unchanged.
                if (response.IsSuccessStatusCode && responseModel != null && responseModel.IsSuccess)
                {
                    return responseModel;
                }

                return new ResponseDTO<PaymentStatusResponse>
                {
                    Result = null,
                    IsSuccess = false,
                    Message = responseModel?.Message ?? "An error occurred",
                    ResponseCode = (int)response.StatusCode
                };
            }
            catch (Exception ex)
            {
                // Errors while building the URI, sending or parsing all end here too.
                return CommonSettings.HandleExceptionWeb<PaymentStatusResponse>(ex);
            }
        }
    }

}
