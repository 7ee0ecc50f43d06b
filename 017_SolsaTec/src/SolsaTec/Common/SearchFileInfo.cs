/*
 * Describes one matching item from a search reply; its setters are private, so values come from
 * JSON deserialization.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolsaTec.Common
{
	public class SearchFileInfo
	{
		[JsonProperty("path")]
		public string Path { get; private set; }

		[JsonProperty("isDir")]
		public bool IsDir { get; private set; }

		[JsonProperty("mtime")]
		public long ModifyTime { get; private set; }
	}
}
