/*
 * Holds one coupon: type, value, code, optional expiry and description, with string fields empty
 * rather than null by default.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Text.Json.Serialization;

namespace LorbeTo.Models.ResponseModels
{
    public partial class CouponResponseDTO : ObservableObject
    {
        public int Id { get; set; }
        public string CType { get; set; } = string.Empty;
        public string CValue { get; set; } = string.Empty; // Discount value
        public string CCode { get; set; } = string.Empty; // Coupon Code
        public DateTime? ExpiryDate { get; set; }
        public string CDescription { get; set; } = string.Empty; // Coupon Description

        /// <summary>
        /// Generates a bindable IsApplied property that raises PropertyChanged when the flag
        /// changes.
        /// </summary>
        [ObservableProperty]
        [JsonIgnore]
        bool _isApplied;
    }

}
