/*
 * Profile edits as flat string fields plus the picked image. Unlike ProfileDetailsResponseDTO
 * there is no nested address, and PhoneNo and State differ from the response's PhoneNumber and
 * Address.States.
 */
namespace LorbeTo.Models.RequestModels
{
    /// <summary>
    /// Sent as multipart form data, since ProfileImage carries the picked file.
    /// </summary>
    public class UpdateProfileRequestDTO
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string PhoneNo { get; set; }
        public string DOB { get; set; }
        public string Gender { get; set; }
        public string Country { get; set; }
        public string Pincode { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public FileResult ProfileImage { get; set; }
    }
}
