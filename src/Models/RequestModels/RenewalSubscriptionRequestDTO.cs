namespace LorbeTo.Models.RequestModels
{
    /// <summary>
    /// Is used to update the subscription payment status
    /// </summary>
    public class RenewalSubscriptionRequestDTO
    {
        /// <summary>
        /// CouponId is optional. ExistingSubscriptionGuid names the subscription being renewed.
        /// </summary>
        public int? CouponId { get; set; }
        public string? SubscriptionGuid { get; set; }
        public string? ExistingSubscriptionGuid { get; set; }
        public string? DurationType { get; set; }

    }
}
