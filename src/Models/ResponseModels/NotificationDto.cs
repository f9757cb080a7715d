/*
 * One notification row; RowNum and TotalCount place it within a larger result, followed by owner,
 * type, title, message, key-value text, read flag and time added.
 */
using System.Text.Json.Serialization;

namespace LorbeTo.Models.ResponseModels
{
    public class NotificationDto
    {
        public long RowNum { get; set; }
        public int TotalCount { get; set; }
        public int NotificationId { get; set; }
        public string? UserGuid { get; set; }
        public string? NotificationType { get; set; }
        public string? NotificationTittle { get; set; }
        public string? NotificationMessage { get; set; }
        public string? KeyValuePairs { get; set; }
        public bool IsRead { get; set; }
        public DateTime AddedOn { get; set; }
        /// <summary>
        /// Excluded from JSON, so it stays null after deserialization until code sets it.
        /// </summary>
        [JsonIgnore] public string? DisplayTime { get; set; }
    }
}
