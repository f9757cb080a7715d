namespace LorbeTo.Models.ResponseModels.CommonModels
{
    /// <summary>
    /// Envelope of every service call: the server's success flag, message and result, and the
    /// HTTP status code.
    /// </summary>
    public class ResponseDTO<T>
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public T Result { get; set; }
        public int ResponseCode { get; set; }
    }
}
