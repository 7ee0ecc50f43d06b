/*
 * Holds a path and a permission in a JSON-serializable form, storing the path as the string from
 * ToRenleniaPath. OptIn mode serializes only the two fields marked with JsonProperty.
 */
using Newtonsoft.Json;
using SolsaTec.Common;
namespace SolsaTec.Common
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PermOnPathBean
    {
        [JsonProperty]
        private string path;

        [JsonProperty]
        private SandboxACL.SandboxPermission permission;

        /// <summary>
        /// Parameterless constructor leaves both fields at their defaults, for the JSON
        /// deserializer to fill in.
        /// </summary>
        public PermOnPathBean()
        {
        }

        public PermOnPathBean(PermOnPath perm)
            : this(perm.Path, perm.Permission)
        {
        }

        public PermOnPathBean(RenleniaPath path,
            SandboxACL.SandboxPermission permission)
        {
            // The path is stored in string form. PermOnPath's bean constructor turns it back into
            // a path within a sandbox.
            this.path = path.ToRenleniaPath();
            this.permission = permission;
        }

        public string Path
        {
            get
            {
                return path;
            }
        }

        public SandboxACL.SandboxPermission Permission
        {
            get
            {
                return permission;
            }
        }
    }
}
