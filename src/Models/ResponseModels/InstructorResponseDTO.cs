using CommunityToolkit.Mvvm.ComponentModel;
using System.Text.Json.Serialization;

namespace LorbeTo.Models.ResponseModels
{
    /// <summary>
    /// To get the instructor information using Api.Use full for Vertical/Grid List View
    /// </summary>
    public partial class InstructorResponseDTO : ObservableObject
    {
        /// <summary>
        /// Instructor record; IsSelected is view state that raises change notification, so bound
        /// item templates restyle when it is toggled.
        /// </summary>
        public int Id { get; set; }
        public string? InstructorName { get; set; }
        public string? InstructorPosition { get; set; }
        public string? FullDesc { get; set; }
        public string? ProfileImage { get; set; }
        /// <summary>
        /// Sent as text, not a number, so parse it before doing arithmetic.
        /// </summary>
        public string? CourseCount { get; set; }
        [JsonIgnore] [ObservableProperty] private bool isSelected;
    }
}
