/*
 * Holds a login result: user name, access and refresh tokens, and status text.
 */
namespace LorbeTo.Models.ResponseModels
{
    public class CustomerLoginResponseDTO
    {
        public string? UserName { get; set; }
        public string? AccessToken { get; set; }
        public string? RefreshToken { get; set; }
        public string? Status { get; set; }
    }
}
