/*
 * Email and password sent to sign a student in.
 */
namespace LorbeTo.Models.RequestModels
{
    public class StudentLoginRequestDTO
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }
}
