/*
 * Holds a file path and an upload destination path, read and written by Json.NET under the JSON
 * keys filePath and uploadDestPath.
 */
using Newtonsoft.Json;

namespace MileBex.Models
{
    public class UploadPstFileInfo
    {
        public UploadPstFileInfo()
        {
        }

        [JsonProperty("filePath")]
        public string FilePath
        {
            get;
            set;
        }

        [JsonProperty("uploadDestPath")]
        public string UploadDestPath
        {
            get;
            set;
        }
    }
}
