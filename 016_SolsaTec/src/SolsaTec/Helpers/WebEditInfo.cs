using System;

using Newtonsoft.Json;
namespace SolsaTec.Helpers
{
    /// <summary>
    /// The information to help us to open the web-sited app
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class WebEditInfo
    {
        /// <summary>
        /// URL to open
        /// </summary>
        public String url;

        /// <summary>
        /// URL to unlock the object if failed to get the UNLOCK request
        /// </summary>
        public String unlockUrl;

        /// <summary>
        /// The threshold in bytes of the maximum size of an object to be uploaded
        /// </summary>
        public Int64 maxSize;

        /// <summary>
        /// Path of the object root
        /// </summary>
        public String path;

        /// <summary>
        /// version of the objects
        /// </summary>
        public Int64 version;

        /// <summary>
        /// ID of the sandbox
        /// </summary>
        public Int64 sandboxId;

        /// <summary>
        /// A magic number for matching a object we download, which can be any number
        /// </summary>
        public Int64 sandboxMagic;

        /// <summary>
        /// Size of the object. 
        /// </summary>
        public Int64 size;
    }
}
