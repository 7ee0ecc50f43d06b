/*
 * JSON body carrying only the shortcut name, under "shortcutName".
 */
namespace SolsaTec.Connection
{
    using Newtonsoft.Json;

    [JsonObject]
    public class CreateShortcutBean
    {
        [JsonProperty("shortcutName")]
        public string ShortcutName{ get; set; }
    }
}
