namespace LorbeTo.Models.ResponseModels.CommonModels
{
    /// <summary>
    /// Envelope of the health-check and device-token calls.
    /// </summary>
    public class APIResponse<T>
    {
        public int StatusCode { get; set; }
        public string StatusMessage { get; set; }
        public T Data { get; set; }
    }
}
