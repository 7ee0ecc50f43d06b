/*
 * Holds the error fields common to service replies (HTTP status, error code, detail message and a
 * raw payload string) and a single-image signature reply that adds a token and a path to them.
 */
using Newtonsoft.Json;

namespace Renlenia.Common.Models.LightApp
{
    public class FailedResult
    {
        [JsonProperty("httpStatusCode")]
        public int HttpStatusCode { get; set; }

        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }

        [JsonProperty("detailMsg")]
        public string DetailMessage { get; set; }

        [JsonProperty("payload")]
        public string Payload { get; set; }
    }

    public class GetEmbImgSigResult : FailedResult
    {
        [JsonProperty("sig")]
        public string Token { get; set; }

        [JsonProperty("imageRelativePath")]
        public string ImageRelativePath { get; set; }
    }
}
