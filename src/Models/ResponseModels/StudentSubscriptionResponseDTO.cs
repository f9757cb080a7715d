/*
 * One subscription held by the user, with type, nullable start, end and added dates, status and
 * expiry text, plus active, expired and renewable flags from the server.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Text.Json.Serialization;

namespace LorbeTo.Models.ResponseModels
{
    /// <summary>
    /// To get the All users subscription list using Api.Use full for Horizontal list View
    /// </summary>
    public partial class StudentSubscriptionResponseDTO:ObservableObject
    {
        public int Id { get; set; }
        public string? SubscriptionType { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? AddedOn { get; set; }
        public string? Status { get; set; }
        public string? ExpirationText { get; set; }
        /// <summary>
        /// These three fields are excluded from JSON and generate notifying properties; as
        /// non-nullable strings with no initializer, they start null until code sets them.
        /// </summary>
        [JsonIgnore] [ObservableProperty] private string _subscriptionDesc;
        [JsonIgnore] [ObservableProperty] private string _sIconSrc;
        [JsonIgnore] [ObservableProperty] private string _sText;
        public bool IsActive { get; set; }
        public bool IsExpired { get; set; }
        public bool IsRenewable { get; set; }
        public string? SubscriptionGuid  { get; set; }
    }
}
