using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorbeTo.Services.IServices
{
    public interface INotificationService
    {
        Task<ResponseDTO<int>> GetUnreadNotificationCount();
        /// <summary>
        /// pageSize comes before pageNumber here, the reverse of GetAllCourseWithFilters. isRead is
        /// an optional string.
        /// </summary>
        Task<ResponseDTO<List<NotificationDto>>> GetNotificationInfoByFilters(int pageSize, int pageNumber, string? isRead = null);

        Task<ResponseDTO<bool>> MarkAsRead(int notificationId);

        Task<ResponseDTO<bool>> MarkAllAsRead();

    }
}
