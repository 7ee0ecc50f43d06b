namespace App.Screenshots {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    internal class ResourceStrings {
        
        /// <summary>
        /// Null until ResourceManager is first read.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null means the current UI culture is used for every lookup.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal ResourceStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    // Created lazily on first use. Without a lock, two threads racing here may
                    // each build a manager; the last assignment wins, which only costs a
                    // duplicate.
                    global::System.Resources.ResourceManager manager = new global::System.Resources.ResourceManager(EmbeddedStringReader.ReadString(1506), typeof(ResourceStrings).Assembly);
                    resourceMan = manager;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Button_Cancel {
            get {
                // Returns null when the key has no entry for the culture or its fallbacks.
                return ResourceManager.GetString(EmbeddedStringReader.ReadString(1577), resourceCulture);
            }
        }
        
        internal static string Button_OK {
            get {
                return ResourceManager.GetString(EmbeddedStringReader.ReadString(1604), resourceCulture);
            }
        }
        
        internal static string QuickSwitch_Notify_Message {
            get {
                return ResourceManager.GetString(EmbeddedStringReader.ReadString(1623), resourceCulture);
            }
        }
        
        internal static string Window_RenleniaTitle {
            get {
                return ResourceManager.GetString(EmbeddedStringReader.ReadString(1676), resourceCulture);
            }
        }
        
        internal static string Window_TipTitle {
            get {
                return ResourceManager.GetString(EmbeddedStringReader.ReadString(1717), resourceCulture);
            }
        }
    }
}
