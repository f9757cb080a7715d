/*
 * Holds one category with its description and a course count kept as a string, plus a bindable
 * selection flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Text.Json.Serialization;

namespace LorbeTo.Models.ResponseModels
{
    public partial class CategoryResponseDTO:ObservableObject
    {
        public int Id { get; set; }
        public string? CategoryName { get; set; } 
		public string? FullDesc {  get; set; }
		public string? CourseCount { get; set; }

		#region Event Model's data members

		/// <summary>
		/// The toolkit generates an IsSelected property from this field that raises PropertyChanged
		/// when it changes.
		/// </summary>
		[ObservableProperty]
        [JsonIgnore]
        bool isSelected;
        #endregion
    }
}
