/*
 * Holds the result of an embedded-image signature request as a value type that Json.NET reads and
 * writes. Each public property is a plain pass-through to one private field, serialized under the
 * key named in its JsonProperty attribute.
 */
using Newtonsoft.Json;

namespace SolsaTec.Helpers
{
    /// <summary>
    /// 嵌入图片的签名结果
    /// </summary>
    public struct GetEmbImgSigResult
    {
        private string _Token;
        private string _ImageRelativePath;
        /// <summary>
        /// Stays 0 when the JSON has no httpStatusCode, because struct fields start zeroed and
        /// strings start null.
        /// </summary>
        private int _HttpStatusCode;
        private string _Code;

        private string _Message;

        private string _Payload;

        /// <summary>
        /// 签名值
        /// </summary>
        [JsonProperty("sig")]
        public string Token
        {
            // The signature travels under the JSON key "sig", not "token".
            get => _Token;
            set => _Token = value;
        }

        /// <summary>
        /// 图片相对路径
        /// </summary>
        [JsonProperty("imageRelativePath")]
        public string ImageRelativePath
        {
            get => _ImageRelativePath;
            set => _ImageRelativePath = value;
        }

        /// <summary>
        /// Http状态码
        /// </summary>
        [JsonProperty("httpStatusCode")]
        public int HttpStatusCode
        {
            get => _HttpStatusCode;
            set => _HttpStatusCode = value;
        }

        /// <summary>
        /// 错误码
        /// </summary>
        [JsonProperty("errorCode")]
        public string ErrorCode
        {
            // Backs ErrorCode, whose JSON key is "errorCode".
            get => _Code;
            set => _Code = value;
        }

        /// <summary>
        /// 错误信息
        /// </summary>
        [JsonProperty("detailMsg")]
        public string DetailMessage
        {
            // Backs DetailMessage, whose JSON key is "detailMsg".
            get => _Message;
            set => _Message = value;
        }

        /// <summary>
        /// Kept as a raw string; this type does not parse its contents.
        /// </summary>
        [JsonProperty("payload")]
        public string Payload
        {
            get => _Payload;
            set => _Payload = value;
        }

    }
}
