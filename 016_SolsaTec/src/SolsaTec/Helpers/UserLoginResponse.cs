/*
 * Json.NET class for a login reply holding a token, user name and nickname, each keyed by its
 * field name.
 */
using Newtonsoft.Json;

namespace SolsaTec.Helpers
{
    [JsonObject(MemberSerialization.OptOut)]
    internal class UserLoginResponse
    {
        public string token;
        public string userName;
        public string nickName;
    }
}
