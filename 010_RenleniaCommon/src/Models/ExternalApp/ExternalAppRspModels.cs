using Newtonsoft.Json;
using System.Collections.Generic;

namespace Renlenia.Common.Models.ExternalApp
{
    /// <summary>
    /// Base for the response types below: the failure fields are shared, so a result carries either
    /// its payload or these error details.
    /// </summary>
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

    /// <summary>
    /// Sig result for one embedded image; the "sig" key maps to Token.
    /// </summary>
    public class GetEmbImgSigResult : FailedResult
    {
        [JsonProperty("sig")]
        public string Token { get; set; }

        /// <summary>
        /// <para>the relative path of the image without leading '/'</para>
        /// ***ATTENTION***
        /// <para>The RETURNING PATH needs be URL encoded by your own in certain scenarios.</para>
        /// eg. for new_./cpp_img(1).png, the encoded one is new_.%2Fcpp_img%281%29.png please mind
        /// the dot between new_ and / will NOT be encoded
        /// </summary>
        [JsonProperty("imageRelativePath")]
        public string ImageRelativePath { get; set; }
    }

    /// <summary>
    /// Batch form; each entry pairs the requested name with its new path and sig.
    /// </summary>
    public class BatchGetEmbImgSigResult : FailedResult
    {
        [JsonProperty("images")]
        public IReadOnlyList<ImageSigItem> Images { get; set; }
    }

    public class ImageSigItem
    {
        /// <summary>
        /// The "imageName" key holds the name that was sent in the request.
        /// </summary>
        [JsonProperty("imageName")]
        public string OldImageRelativeName { get; set; }

        /// <summary>
        /// <para>the relative path of the image without leading '/'</para>
        /// ***ATTENTION***
        /// <para>The RETURNING PATH needs be URL encoded by your own in certain scenarios.</para>
        /// eg. for new_./cpp_img(1).png, the encoded one is new_.%2Fcpp_img%281%29.png please mind
        /// the dot between new_ and / will NOT be encoded
        /// </summary>
        [JsonProperty("imageRelativePath")]
        public string ImageRelativePath { get; set; }

        [JsonProperty("sig")]
        public string Token { get; set; }
    }
}
