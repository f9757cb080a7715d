/*
 * Holds a notification's type plus the course, content and heading identifiers it refers to.
 */
namespace LorbeTo.Models.BindingModels
{
    public class CourseNotification
    {
        public string ? NotificationType { get; set; }
        public string? CourseId { get; set; }
        public string? ContentId { get; set; }
        public string? ContentHeadingId { get; set; }

    }
}
