/*
 * Attribute placed on a class to describe a namespace-extension target. Name, target kind and item
 * attributes are required by the constructor, while icon, sort order, tile, tip, folder, Control
 * Panel and root-node settings are set through properties. Clone gives a copy with its own
 * root-node table.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace LogicNP.EZNamespaceExtensions
{
	[AttributeUsage(AttributeTargets.Class)]
	public class NSETargetInfo : Attribute
	{
		#region Required Properties

		private NSEItemAttributes attributes;

		public NSEItemAttributes Attributes
		{
			get { return attributes; }
			set { attributes = value; }
		}

		private NSEVisibility nseVisibility;

		public NSEVisibility NSEVisibility
		{
			get { return nseVisibility; }
			set { nseVisibility = value; }
		}

		private string name;
		private NSETarget nseTarget;

		/// <summary>
		/// Null or empty names are rejected here and by the Name setter, so name is always
		/// non-empty.
		/// </summary>
		public NSETargetInfo(string name, NSETarget nseTarget, NSEItemAttributes attributes)
		{
			if (String.IsNullOrEmpty(name))
			{
				throw new ArgumentException("name");
			}
			this.nseTarget = nseTarget;
			this.name = name;
			this.attributes = attributes;
		}

		/// <summary>
		/// An existing key is overwritten rather than duplicated.
		/// </summary>
		public void AddRootNodeProperty(string name, object value)
		{
			rootNodeProperties[name] = value;
		}
		#endregion

		#region Optional properties

		/// <summary>
		/// Both index properties start at -1 until assigned.
		/// </summary>
		private int iconIndex = -1;

		public int IconIndex
		{
			get { return iconIndex; }
			set { iconIndex = value; }
		}

		private int sortOrderIndex = -1;

		public int SortOrderIndex
		{
			get { return sortOrderIndex; }
			set { sortOrderIndex = value; }
		}

		private string iconFile = String.Empty;

		public string IconFile
		{
			get { return iconFile; }
			set { iconFile = value; }
		}



		private string tileInfo = String.Empty;

		public string TileInfo
		{
			get { return tileInfo; }
			set { tileInfo = value; }
		}

		private string infoTip = String.Empty;

		public string InfoTip
		{
			get { return infoTip; }
			set { infoTip = value; }
		}
		
        #endregion
		
		#region Critical properties

		public string Name
		{
			get { return name; }
			set 
			{ 
				if (String.IsNullOrEmpty(value))
				{
					throw new ArgumentException();
				}
				name = value; 
			}
		}
		
		private string fileSystemFolder = String.Empty;

		/// <summary>
		/// Starts empty, but the setter rejects null or empty values, so once assigned it cannot be
		/// cleared again.
		/// </summary>
		public string FileSystemFolder
		{
			get { return fileSystemFolder; }
			set 
			{ 
				if (String.IsNullOrEmpty(value))
				{
					throw new ArgumentException();
				}
				fileSystemFolder = value; 
			}
		}

		public NSETarget Target
		{
			get { return nseTarget; }
			set { nseTarget = value; }
		}
		#endregion

		#region ControlPanel

		private ControlPanelCategory cpCategory;

		public ControlPanelCategory ControlPanelCategory
		{
			get { return cpCategory; }
			set { cpCategory = value; }
		}		

		private string protocol;

		public string Protocol
		{
			get { return protocol; }
			set { protocol = value; }
		}
		#endregion

		internal Hashtable rootNodeProperties = new Hashtable();

		/// <summary>
		/// Clone goes through the constructor, so the name is validated again. The root-node table
		/// is a new Hashtable that holds the same value objects.
		/// </summary>
		public NSETargetInfo Clone()
		{
			return new NSETargetInfo(name, nseTarget, attributes)
			{
				nseVisibility = nseVisibility,
				iconIndex = iconIndex,
				sortOrderIndex = sortOrderIndex,
				iconFile = iconFile,
				tileInfo = tileInfo,
				infoTip = infoTip,
				fileSystemFolder = fileSystemFolder,
				cpCategory = cpCategory,
				protocol = protocol,
				rootNodeProperties = (Hashtable)rootNodeProperties.Clone(),
			};

		}
	}
}
