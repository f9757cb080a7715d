/*
 * Request body pairing a location string with exception text for logging.
 */
namespace LorbeTo.Models.RequestModels.CommonModels
{
    public class LogRequest
    {
        public string loc { get; set; }
        public string Exception { get; set; }
    }
}
