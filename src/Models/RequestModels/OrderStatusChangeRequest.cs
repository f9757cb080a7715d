/*
 * Pairs the order's identifier with the order id, payment id and signature, named as Razorpay's
 * checkout names them.
 */
namespace LorbeTo.Models.RequestModels
{
    public class OrderStatusChangeRequest
    {
        public string OrderGuid { get; set; }
        public string razorpay_order_id { get; set; }
        public string razorpay_signature { get; set; }
        public string razorpay_payment_id { get; set; }
    }
}
