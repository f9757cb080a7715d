using LorbeTo.Models.RequestModels;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using System.Threading.Tasks;

namespace LorbeTo.Services.IServices
{
    public interface IAuthService
    {
        Task<ResponseDTO<CustomerLoginResponseDTO>> CustomerLoginRequest(string email, string password);
        /// <summary>
        /// Registration and reset-link results carry only a string payload.
        /// </summary>
        Task<ResponseDTO<string>> RegisterNewStudent(StudentRegistrationRequestDTO requestDTO);
        Task<ResponseDTO<string>> SendPasswordResetLink(string email);
    }
}
