/*
 * JSON models for a batch signature reply: the shared error fields plus a list of images, each
 * pairing a name, relative path and a token read from "sig".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Renlenia.Common.Models.LightApp
{
    public class BatchGetEmbImgSigResult : FailedResult
    {
        [JsonProperty("images")]
        public IReadOnlyList<ImageSigItem> Images { get; set; }
    }

    public class ImageSigItem
    {
        [JsonProperty("imageName")]
        public string OldImageRelativeName { get; set; }

        [JsonProperty("imageRelativePath")]
        public string ImageRelativePath { get; set; }

        [JsonProperty("sig")]
        public string Token { get; set; }
    }
}
