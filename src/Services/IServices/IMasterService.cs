using LorbeTo.Models.RequestModels;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorbeTo.Services.IServices
{
    public interface IMasterService
    {
        /// <summary>
        /// Countries come back as plain strings, unlike categories and instructors, which use DTOs.
        /// </summary>
        Task<ResponseDTO<List<string>>> GetAllCountries();
        Task<ResponseDTO<List<CategoryResponseDTO>>> GetAllCategories();

        Task<ResponseDTO<List<InstructorResponseDTO>>> GetAllInstructors();
    }
}
