/*
 * Request body whose single token serializes under the camel-case name refreshToken.
 */
using System.Text.Json.Serialization;

namespace LorbeTo.Models.RequestModels.CommonModels
{
    public class RefreshTokenRequest
    {
        [JsonPropertyName("refreshToken")]
        public string RefreshToken { get; set; }
    }
}
