/*
 * JSON shape for lock details: a flag, lock time, machine, user and nickname. OptOut mode
 * serializes every public field.
 */
using Newtonsoft.Json;

using SolsaTec.Common;
namespace SolsaTec.Helpers
{
    [JsonObject(MemberSerialization.OptOut)]
    public class AuxInfoBean
    {
        public bool isLocked;
        public long lockedTime;
        public string machineName;
        public string userName;
        public string nickName;
    }
}
