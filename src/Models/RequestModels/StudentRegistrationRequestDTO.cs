/*
 * A new student's sign-up fields, all plain strings. The password travels as Pwd and the referral
 * code as ReferalCode.
 */
namespace LorbeTo.Models.RequestModels
{
    public class StudentRegistrationRequestDTO
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string PhoneNo { get; set; }
        public string Country { get; set; }
        public string Pwd { get; set; }
        public string ReferalCode { get; set; }
    }
}
