/*
 * Loads the enterprise configuration from a data file. Each read of Config parses the file anew
 * into a fresh instance, or gives null when no data comes back.
 */
using System;
using Newtonsoft.Json;
using SolsaTec.Helpers;
using SyvoNor.Utils;

namespace
   SolsaTec.Connection {
    public partial class EnterpriseConfiguration {
        public static EnterpriseConfiguration Config {
            get {
                String dat = BasicUtils.GetStringFromDataFile(FileName);
                if (dat != null)
                    return new EnterpriseConfiguration(dat);
                else
                    return null;
            }
        }

        private EnterpriseConfigurationBean content;

        public EnterpriseConfigurationBean Content {
            get {
                return content;
            }

            private set {
                content = value;
            }
        }

        private EnterpriseConfiguration(String json) {
            // Content is set only here, so it stays the bean parsed at construction.
            Content = JsonUtils.DeserializeObject<EnterpriseConfigurationBean>(json);
        }
    }
}
