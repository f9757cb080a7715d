using LorbeTo.Models.RequestModels;
using LorbeTo.Models.ResponseModels;
using LorbeTo.Models.ResponseModels.CommonModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorbeTo.Services.IServices
{
    public interface ISubscriptionService
    {
        Task<ResponseDTO<List<SubscriptionResponseDTO>>> GetAllSubscriptionPlans();

        Task<ResponseDTO<List<HomeSubscriptionResponseDTO>>> GetAllHomeSubscriptionPlans();

        Task<ResponseDTO<List<CouponResponseDTO>>> GetAllAvailableCoupons();


        /// <summary>
        /// Create and renewal requests take different request DTOs.
        /// </summary>
        Task<ResponseDTO<CreatedOrderResponseDTO>> CreateOrderWithPaymentRequest(SubscriptionRequestDTO requestDTO);

        Task<ResponseDTO<InstaMojoOrderResponse>> CreateOrderAndInstaMojoPaymentRequest(SubscriptionRequestDTO requestDTO);


        Task<ResponseDTO<PaymentStatusResponse>> UpdateOrderPaymentStatus(OrderStatusChangeRequest requestDTO);

        /// <summary>
        /// Renewal counterpart of CreateOrderAndInstaMojoPaymentRequest, returning the same
        /// response type.
        /// </summary>
        Task<ResponseDTO<InstaMojoOrderResponse>> CreateRenewalOrderAndInstaMojoPaymentRequest(RenewalSubscriptionRequestDTO requestDTO);

        /// <summary>
        /// Only order_id is required. The payment fields default to null.
        /// </summary>
        Task<ResponseDTO<PaymentStatusResponse>> UpdateOrderPaymentStatusByInstaMojo(string order_id, string? payment_id = null, string? payment_status = null, string? payment_request_id = null);

        /// <summary>
        /// The renewal variant also requires esub_guid alongside order_id.
        /// </summary>
        Task<ResponseDTO<PaymentStatusResponse>> UpdateRenewalOrderPaymentStatusByInstaMojo(string order_id,string esub_guid, string? payment_id = null, string? payment_status = null, string? payment_request_id = null);

    }
}
