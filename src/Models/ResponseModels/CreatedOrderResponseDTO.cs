/*
 * Holds a created order: ids, buyer details and total price, all strings defaulting to empty;
 * CreateOrderWithPaymentRequest returns it inside a ResponseDTO.
 */
using System.Text.Json.Serialization;

namespace LorbeTo.Models.ResponseModels
{
    public class CreatedOrderResponseDTO
    {
        public string OrderId { get; set; } = string.Empty;
        public string OrderGuid { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string UserEmail { get; set; } = string.Empty;
        public string UserContact { get; set; } = string.Empty;
        public string TotalPrice { get; set; } = string.Empty;
    }
}
