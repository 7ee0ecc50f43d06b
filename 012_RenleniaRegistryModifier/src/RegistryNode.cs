namespace Renlenia.RegistryModifier
{
	/// <summary>
	/// Shared name and flags for registry keys and values; Override starts as true unless it is
	/// set.
	/// </summary>
	public abstract class RegistryNode
	{
		private string name;
		private bool remove;
		private bool @override = true;

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
		public string Name
		{
			get => this.name;
			set => this.name = value;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="RegistryNode"/> is remove.
		/// </summary>
		/// <value>
		///   <c>true</c> if remove; otherwise, <c>false</c>.
		/// </value>
		public bool Remove
		{
			get => this.remove;
			set => this.remove = value;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="RegistryNode"/> is override.
		/// </summary>
		/// <value>
		///   <c>true</c> if override; otherwise, <c>false</c>.
		/// </value>
		public bool Override
		{
			get => this.@override;
			set => this.@override = value;
		}
	}
}
