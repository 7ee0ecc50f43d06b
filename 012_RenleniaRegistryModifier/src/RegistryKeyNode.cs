using System.Collections.Generic;

namespace Renlenia.RegistryModifier
{
	/// <summary>
	/// A key in the tree, holding its parent link plus the child keys and values below it.
	/// </summary>
	public class RegistryKeyNode : RegistryNode
	{
		private RegistryKeyNode parent;
		private readonly ICollection<RegistryKeyNode> children = new List<RegistryKeyNode>();
		private readonly ICollection<RegistryValueNode> values = new List<RegistryValueNode>();

		/// <summary>
		/// Gets or sets the parent key
		/// </summary>
		/// <value>
		/// The parent.
		/// </value>
		public RegistryKeyNode Parent
		{
			get => this.parent;
			set => this.parent = value;
		}

		/// <summary>
		/// 获取或设置此键的下级键
		/// </summary>
		public ICollection<RegistryKeyNode> Children => this.children;

		/// <summary>
		/// 获取或设置此键下的键值
		/// </summary>
		public ICollection<RegistryValueNode> Values => this.values;

		/// <summary>
		/// Builds a slash-joined path from the root down, for example "Root/Sub/Leaf".
		/// </summary>
		public override string ToString()
		{
			string path = this.Name;
			if (Parent != null)
			{
				path = Parent + "/" + this.Name;
			}
			return path;
		}
	}
}
