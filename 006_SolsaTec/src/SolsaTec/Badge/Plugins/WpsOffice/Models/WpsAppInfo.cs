using System;
using System.Collections.Generic;

namespace SolsaTec.Badge.Plugins.WpsOffice.Models
{
    /// <summary>A running WPS application's automation object and its top-level windows.</summary>
    public class WpsAppInfo<TApp>
    {
        public TApp Application { get; set; }

        public List<IntPtr> Handles { get; } = new List<IntPtr>();
    }
}
