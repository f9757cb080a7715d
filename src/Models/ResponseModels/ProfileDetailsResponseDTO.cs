/*
 * The profile as read back from the server. The image is a string and the address is nested in
 * AddressResponseDTO, whose fields the update request carries flat.
 */
namespace LorbeTo.Models.ResponseModels
{
    public class ProfileDetailsResponseDTO
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string PhoneNumber { get; set; }
        public string Gender { get; set; }
        public string DOB { get; set; }
        public string ProfileImage { get; set; }
        public AddressResponseDTO Address { get; set; }
    }

    public class AddressResponseDTO
    {
        public string Country { get; set; }
        /// <summary>
        /// Plural here, while the update request uses State.
        /// </summary>
        public string States { get; set; }
        public string City { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string Pincode { get; set; }
    }
}
