/*
 * Carries one shortcut name, read and written by Newtonsoft.Json under the "shortcutName" key.
 */
using Newtonsoft.Json;

namespace SolsaTec.Connection
{
    [JsonObject]
    public class CreateShortcutBean
    {
        public CreateShortcutBean()
        {

        }

        [JsonProperty("shortcutName")]
        public string ShortcutName { get; set; }
    }
}
