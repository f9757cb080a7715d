using LorbeTo.Models;
using LorbeTo.Models.RequestModels;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorbeTo.Services.IServices
{
    public interface IStudentService
    {
        Task<ResponseDTO<bool>> CheckCourseSubscription(int courseId);
        /// <summary>
        /// Both parameters are optional and default to null.
        /// </summary>
        Task<ResponseDTO<List<WeeklyStreakDTO>>> GetWeeklyStreakDataAsync(DateTime? startDate = null, string? pressedText=null);
        Task<ResponseDTO<string>> CreateNewDailyStreak();
        Task<ResponseDTO<UserBasicDetailsResponseDTO>> GetUserBasicDetails();
        Task<ResponseDTO<List<StudentSubscriptionResponseDTO>>> GetStudentSubscriptionPlan();
        Task<ResponseDTO<ProfileDetailsResponseDTO>> GetUserProfileDetails();
        Task<ResponseDTO<string>> UpdateStudentProfileResult(UpdateProfileRequestDTO requestDTO);
        Task<ResponseDTO<StreakCountDTO>> GetContinuosStreakCount();
    }
}
