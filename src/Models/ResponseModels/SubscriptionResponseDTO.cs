/*
 * A purchasable subscription plan: title, keyword, description, GUID, refer amount, an affiliate
 * value, and price strings for monthly and yearly terms, each with actual and selling figures for
 * first purchase and renewal. Prices remain strings as received, so any arithmetic needs parsing
 * first.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Text.Json.Serialization;

namespace LorbeTo.Models.ResponseModels
{
    /// <summary>
    /// To get the All subscription list using Api.Use full for Horizontal list View
    /// </summary>
    public partial class SubscriptionResponseDTO : ObservableObject
    {
        public int Id { get; set; }
        public string? SubscriptionTitle { get; set; }
        public string? ReferAmount { get; set; }
        public string? MonthlyActualPrice { get; set; }
        public string? MonthlySellingPrice { get; set; }
        public string? YearlyActualPrice { get; set; }
        public string? YearlySellingPrice { get; set; }
        public string? MonthlyRenewalActualPrice { get; set; }
        public string? MonthlyRenewalSellingPrice { get; set; }
        public string? YearlyRenewalActualPrice { get; set; }
        public string? YearlyRenewalSellingPrice { get; set; }
        public string? IsAffilate { get; set; }
        public string? SubKeyWord { get; set; }
        public string? Description { get; set; }
        public string? SubscriptionGuid { get; set; }
        /// <summary>
        /// These three flags are excluded from JSON and generated as notifying properties for
        /// selection and the term tabs; the tab flags are independent booleans, so both can be true
        /// or false at once.
        /// </summary>
        [JsonIgnore]
        [ObservableProperty]
        private bool _isSelected;
        [JsonIgnore]
        [ObservableProperty]
        private bool _isMonthlyTab;
        [JsonIgnore]
        [ObservableProperty]
        private bool _isYearlyTab;
    }
}
