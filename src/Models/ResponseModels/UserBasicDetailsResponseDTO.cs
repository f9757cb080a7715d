/*
 * The signed-in student's short details: name, contact, image, own referral code and an admin
 * WhatsApp number.
 */
namespace LorbeTo.Models.ResponseModels
{
    public class UserBasicDetailsResponseDTO
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string PhoneNumber { get; set; }
        public string ProfileImage { get; set; }
        public string RefCode { get; set; }
        public string AdminWhatsAppNumber { get; set; }
    }
}
