using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorbeTo.Services.IServices
{
    public interface ICourseService
    {
        /// <summary>
        /// Paging defaults to page 1 of 20 items. Every filter is optional and defaults to null.
        /// </summary>
        Task<ResponseDTO<List<AllCourseResponseDTO>>> GetAllCourseWithFilters(int pageNumber = 1, int pageSize = 20, string? searchText = null, string? sortBy = null, string? categoryId = null, string? instructorId = null, string? subscriptionType = null);
        Task<ResponseDTO<CourseDetailsResponseDTO>> GetCourseDetails(int courseId);
        Task<ResponseDTO<List<OngoingCoursesResponseDTO>>> GetOngoingCourses(int count = 0);
        Task<ResponseDTO<CourseLastViewedDetailsResponseDTO>> GetCourseLastViewedDetails(int courseId);

    }
}
