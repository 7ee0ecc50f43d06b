/*
 * Loads the enterprise configuration by reading a data file and deserializing its JSON into a
 * bean.
 */
using SolsaTec.Helpers;
using SyvoNor.Utils;

namespace SolsaTec.Connection
{
	public partial class EnterpriseConfiguration
	{
		/// <summary>
		/// Data file of the enterprise configuration.
		/// </summary>
		private const string FileName = "enterprise_configuration.dat";

		private EnterpriseConfigurationBean content;

		public static EnterpriseConfiguration Config
		{
			get
			{
				// Each access rereads the file and builds a new instance. A null result from the
				// reader yields null rather than an empty configuration.
				string stringFromDataFile = BasicUtils.GetStringFromDataFile(EnterpriseConfiguration.FileName);
				if (stringFromDataFile != null)
				{
					return new EnterpriseConfiguration(stringFromDataFile);
				}
				return null;
			}
		}

		public EnterpriseConfigurationBean Content
		{
			get
			{
				return content;
			}
			private set
			{
				content = value;
			}
		}

		/// <summary>
		/// Deserialization happens once here, and the private setter keeps Content fixed afterward.
		/// </summary>
		private EnterpriseConfiguration(string json)
		{
			Content = JsonUtils.DeserializeObject<EnterpriseConfigurationBean>(json);
		}
	}
}
