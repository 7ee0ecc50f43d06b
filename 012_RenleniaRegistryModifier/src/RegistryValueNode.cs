using Microsoft.Win32;
using System.Diagnostics;

namespace Renlenia.RegistryModifier
{
	/// <summary>
	/// The debugger shows a value as "Name (Type: Data)".
	/// </summary>
	[DebuggerDisplay("{" + nameof(Name) + "} ({" + nameof(Type) + "}: {" + nameof(Data) + "})")]
	public class RegistryValueNode : RegistryNode
	{
		/// <summary>
		/// Data is kept as text no matter which kind the value is.
		/// </summary>
		private RegistryValueKind type;
		private string data;

		/// <summary>
		/// Gets or sets the type.
		/// </summary>
		/// <value>
		/// The type.
		/// </value>
		public RegistryValueKind Type
		{
			get => this.type;
			set => this.type = value;
		}

		/// <summary>
		/// Gets or sets the data.
		/// </summary>
		/// <value>
		/// The data.
		/// </value>
		public string Data
		{
			get => this.data;
			set => this.data = value;
		}
	}
}
