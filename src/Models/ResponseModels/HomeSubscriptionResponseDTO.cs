using CommunityToolkit.Mvvm.ComponentModel;
using System.Text.Json.Serialization;

namespace LorbeTo.Models.ResponseModels
{
    /// <summary>
    /// To get the All subscription list using Api.Use full for Horizontal list View
    /// </summary>
    public partial class HomeSubscriptionResponseDTO : ObservableObject
    {
        /// <summary>
        /// Plan data from the API; SIconSrc and IsSelected are set by the app for showing and
        /// picking plans.
        /// </summary>
        public int Id { get; set; }
        public string? SubscriptionTitle { get; set; }
        public string? SubKeyWord { get; set; }
        public string? Description { get; set; }
        /// <summary>
        /// Excluded from JSON, so the app must fill this in after each load.
        /// </summary>
        [JsonIgnore] public string? SIconSrc { get; set; }
        [JsonIgnore]
        [ObservableProperty]
        private bool _isSelected;
    }
}
