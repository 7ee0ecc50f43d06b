/*
 * Groups search hits by sandbox id; IsItemsFiltered comes from the "itemsFiltered" flag next to
 * the item list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SolsaTec.Common
{
	public class SearchSandboxInfo
	{
		[JsonProperty("resultType")]
		public string ResultType { get; private set; }

		[JsonProperty("sndId")]
		public long SandboxId { get; private set; }

		[JsonProperty("items")]
		public List<SearchFileInfo> Children { get; private set; }

		[JsonProperty("itemsFiltered")]
		public bool IsItemsFiltered { get; private set; }
	}
}
