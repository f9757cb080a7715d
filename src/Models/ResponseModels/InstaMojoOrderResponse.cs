/*
 * Order reply holding an id, order GUID, long URL and status, all nullable strings.
 */
namespace LorbeTo.Models.ResponseModels
{
    public class InstaMojoOrderResponse
    {
        public string? id { get; set; }
        public string? orderGuid { get; set; }
        public string? longurl { get; set; }
        public string? status { get; set; }
    }
}
