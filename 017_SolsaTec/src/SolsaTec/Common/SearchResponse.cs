/*
 * Top-level search reply, holding one entry per sandbox under "results".
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolsaTec.Common
{
	public class SearchResponse
	{
		[JsonProperty("results")]
		public List<SearchSandboxInfo> Results { get; private set; }
	}
}
