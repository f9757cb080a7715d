/*
 * Progress record for a course the user is taking: identifiers, names, thumbnail, viewed and total
 * content counts, last-viewed content ids, subscription type, and nullable percentage and progress
 * values from the server. One observable field and two plain strings are excluded from JSON and
 * hold display state that code fills in.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Text.Json.Serialization;

namespace LorbeTo.Models.ResponseModels
{
    /// <summary>
    /// To get the all the Ongoing coures data using Api.Use full for both Horizontal and Vertical/List Grid Views
    /// </summary>
    public partial class OngoingCoursesResponseDTO : ObservableObject
    {
        /// <summary>
        /// The generated ProgressAnimatedValue raises change notifications, so bound views update
        /// whenever code changes it; it starts at 0 and is separate from ProgressValue.
        /// </summary>
        [JsonIgnore]
        [ObservableProperty]
        private double _progressAnimatedValue;
        public string? CourseName { get; set; }
        public string? CourseUrl { get; set; }
        public int CourseId { get; set; }
        public string? InstructorName { get; set; }
        public string? ThumbImage { get; set; }
        public string? DisplayOrder { get; set; }
        public int TotalViewed { get; set; }
        public int TotalContent { get; set; }
        public string? LastCHId { get; set; }
        public string? LastContDetailId { get; set; }
        public string? SubscriptionType { get; set; }
        public decimal? Percentage { get; set; }
        public double? ProgressValue { get; set; }
        public int? TotalCourseCount { get; set; }
        public string? UserGuid { get; set; }
        public string? PassKey { get; set; }
        /// <summary>
        /// Both excluded from JSON; null after deserialization until assigned in code.
        /// </summary>
        [JsonIgnore] public string? SIconSrc { get; set; }
        [JsonIgnore] public string? SText { get; set; }

    }
}
