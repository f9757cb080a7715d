/*
 * Server status record with a numeric code, message, description title and body, and last-update
 * time; strings default to empty, not null.
 */
namespace LorbeTo.Models.ResponseModels.CommonModels
{
    public class ServerStatus
    {
        public int Id { get; set; }
        public int StatusCode { get; set; }
        public string StatusMessage { get; set; } = string.Empty;
        public string DescTittle { get; set; } = string.Empty;
        public string DescMessage { get; set; } = string.Empty;
        public DateTime LastUpdated { get; set; }
    }
}
