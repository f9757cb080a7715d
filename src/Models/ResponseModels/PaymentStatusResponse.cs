/*
 * Payment check result: status text, payment id and order GUID, all nullable.
 */
namespace LorbeTo.Models.ResponseModels
{
    public class PaymentStatusResponse
    {
        public string? PaymentStatus { get; set; }
        public string? PaymentId { get; set; }
        public string? OrderGuid { get; set; }
    }
}
