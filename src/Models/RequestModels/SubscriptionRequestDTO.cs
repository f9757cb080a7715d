namespace LorbeTo.Models.RequestModels
{
    /// <summary>
    /// Is used to update the subscription payment status
    /// </summary>
    public class SubscriptionRequestDTO
    {
        /// <summary>
        /// New purchase of the plan SubscriptionGuid; CouponId may be null when no coupon is used.
        /// </summary>
        public int? CouponId { get; set; }
        public string? SubscriptionGuid { get; set; }
        public string? DurationType { get; set; }
      
    }
}
