/*
 * Holds one course row (names, thumbnail, subscription type, video and total counts) on an
 * ObservableObject so views can bind to it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using LorbeTo.Models.RequestModels;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace LorbeTo.Models.ResponseModels
{
    public class AllCourseResponseDTO : ObservableObject
    {
        public int Id { get; set; }
        public string? CourseName { get; set; }
        public string? ThumbImage { get; set; }
        public string? LanguageName { get; set; }
        public string? InstructorName { get; set; }
        public string? CategoryName { get; set; }
        public string? SubscriptionType { get; set; }
        public int TotalVideo { get; set; }
        public int TotalCount { get; set; }
        #region Auto Generated fields
        /// <summary>
        /// System.Text.Json skips these two properties, so that serializer never reads or writes
        /// them and they stay null until code sets them.
        /// </summary>
        [JsonIgnore]
        public string? SIconSrc { get; set; }
        [JsonIgnore]
        public string? SText { get; set; }

        #endregion
    }
}
