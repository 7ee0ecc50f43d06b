/*
 * Holds one sync folder's metadata as read from JSON, plus an optional local NSSandbox that ties
 * it to a folder on disk. Only the private fields tagged JsonProperty are serialized, so the
 * public properties are views over them, with fallbacks for Name and Desc. SetSyncLocation,
 * LoadLocalSandbox and ClearSyncLocation change the sandbox field, and SyncState,
 * IsSyncLocationSet and IsSyncToDisk are all derived from it. Instances sort with the default
 * folder first and the rest by name.
 */
using System;
using System.Collections.Generic;
using Downstream;
using SyvoNor.Utils;
using Renlenia.Common;
using SolsaTec.Context;
using SolsaTec.Helpers;
using Newtonsoft.Json;

namespace SolsaTec.Common
{
	[JsonObject(MemberSerialization.OptIn)]
	[Serializable]
	public class SandboxInfo : IComparable<SandboxInfo>
	{
		public void SetSyncLocation(string location)
		{
			// Replaces any earlier sandbox object, building the new one from this folder's id and
			// magic with the given location.
			this.sandbox = new NSSandbox(this.SandboxId, this.SandboxMagic, location, false);
		}

		public SandboxSyncState SyncState
		{
			get
			{
				// A null sandbox means no local location; otherwise the sandbox's IsPlaceholder
				// flag picks between the two synced states.
				if (!this.IsSyncLocationSet)
				{
					return SandboxSyncState.NotSynced;
				}
				if (!this.sandbox.IsPlaceholder)
				{
					return SandboxSyncState.SyncedToDisk;
				}
				return SandboxSyncState.SyncPlaceholder;
			}
		}

		public bool IsSyncLocationSet
		{
			get
			{
				return this.sandbox != null;
			}
		}

		public void ClearSyncLocation()
		{
			this.sandbox = null;
		}

		public string Name
		{
			get
			{
				// Only the default folder falls back to the localized name when its own is null or
				// empty; other folders can return null.
				if (this.isDefault && string.IsNullOrEmpty(this.name))
				{
					return StringResources.DEFAULT_SYNC_FOLDER_NAME;
				}
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		public string Desc
		{
			get
			{
				return this.desc ?? "";
			}
			set
			{
				this.desc = value;
			}
		}

		public long SandboxId
		{
			get
			{
				return this.sandboxId;
			}
		}

		public long SandboxMagic
		{
			get
			{
				return this.magic;
			}
		}

		public SandboxIdentifier ToIdentifier()
		{
			return new SandboxIdentifier(this.SandboxId, this.SandboxMagic);
		}

		public string DisplayOwnerName
		{
			get
			{
				// For another user's folder this gives ownerNick then owner in parentheses, so
				// nick "Kim" and owner "k7" give "Kim (k7)".
				if (!this.isOwner)
				{
					return this.ownerNick + " (" + this.owner + ")";
				}
				return StringResources.YOU;
			}
		}

		public SandboxACL.Caps Caps
		{
			get
			{
				return this.caps;
			}
		}

		public bool IsPrivate
		{
			get
			{
				return this.exclusiveUser;
			}
		}

		public bool IsDefaultSyncFolder
		{
			get
			{
				return this.isDefault;
			}
		}

		public bool IsOwner
		{
			get
			{
				return this.isOwner;
			}
		}

		public NSSandbox Sandbox
		{
			get
			{
				return this.sandbox;
			}
			private set
			{
				this.sandbox = value;
			}
		}

		public bool IsSyncToDisk
		{
			get
			{
				return this.SyncState == SandboxSyncState.SyncedToDisk;
			}
		}

		public byte[] LanSyncCipher
		{
			get
			{
				return this.lanSyncCipher;
			}
		}

		public string ChannelId
		{
			get
			{
				return this.channelId;
			}
		}

		public string Owner
		{
			get
			{
				return this.owner;
			}
		}

		public string OwnerNick
		{
			get
			{
				return this.ownerNick;
			}
		}

		public long UsedSpace
		{
			get
			{
				return this.usedSpace;
			}
		}

		public bool DoNotSync
		{
			get
			{
				return this.doNotSync;
			}
		}

		public bool Decoupled
		{
			get
			{
				return this.decoupled;
			}
		}

		[JsonConstructor]
		private SandboxInfo()
		{
		}

		/// <summary>
		/// Copies the cipher bytes into a fresh array, but the pathPerms list and the sandbox
		/// object stay shared with the source.
		/// </summary>
		private SandboxInfo(SandboxInfo info)
		{
			this.caps = info.caps;
			this.exclusiveUser = info.exclusiveUser;
			if (info.lanSyncCipher == null)
			{
				this.lanSyncCipher = null;
			}
			else
			{
				byte[] cipherCopy = new byte[info.lanSyncCipher.Length];
				info.lanSyncCipher.CopyTo(cipherCopy, 0);
				this.lanSyncCipher = cipherCopy;
			}
			this.channelId = info.channelId;
			this.sandboxId = info.sandboxId;
			this.magic = info.magic;
			this.isDefault = info.isDefault;
			this.isOwner = info.isOwner;
			this.owner = info.owner;
			this.ownerNick = info.ownerNick;
			this.name = info.name;
			this.desc = info.desc;
			this.canSync = info.canSync;
			this.doNotSync = info.doNotSync;
			this.pathPerms = info.pathPerms;
			this.sandbox = info.sandbox;
			this.usedSpace = info.usedSpace;
			this.decoupled = info.decoupled;
		}

		public SandboxInfo Clone()
		{
			return new SandboxInfo(this);
		}

		public List<CapsOnPathBean> PathPerms
		{
			get
			{
				return this.pathPerms;
			}
			set
			{
				// The setter rejects null, but Clone and JSON reads write the field directly, so
				// PathPerms can still be null.
				Preconditions.CheckNotNull<List<CapsOnPathBean>>(value, "pathPerms", Array.Empty<object>());
				this.pathPerms = value;
			}
		}

		[JsonProperty]
		private SandboxACL.Caps caps;

		[JsonProperty]
		private bool exclusiveUser;

		[JsonProperty]
		private byte[] lanSyncCipher;

		[JsonProperty]
		private string channelId;

		[JsonProperty]
		private long sandboxId;

		[JsonProperty]
		private long magic;

		[JsonProperty]
		private bool isDefault;

		[JsonProperty]
		private bool isOwner;

		[JsonProperty]
		private string owner;

		[JsonProperty]
		private string ownerNick;

		[JsonProperty]
		private string name;

		[JsonProperty]
		private string desc;

		[JsonProperty]
		private long usedSpace;

		[JsonProperty]
		private bool canSync;

		[JsonProperty]
		private bool doNotSync;

		[JsonProperty]
		private List<CapsOnPathBean> pathPerms;

		[JsonProperty]
		private bool decoupled;

		[JsonProperty]
		private NSSandbox sandbox;

		/// <summary>
		/// The default folder sorts before any non-default one; two default or two non-default
		/// folders fall through to the name comparison. A null argument throws, since that is
		/// dereferenced first.
		/// </summary>
		public int CompareTo(SandboxInfo that)
		{
			if (this.IsDefaultSyncFolder && !that.IsDefaultSyncFolder)
			{
				return -1;
			}
			if (!this.IsDefaultSyncFolder && that.IsDefaultSyncFolder)
			{
				return 1;
			}
			return StringUtils.StrCmpLogicalW(this.Name, that.Name);
		}

		public override string ToString()
		{
			string pathPermsJson = ((this.PathPerms != null) ? JsonUtils.SerializeObject(this.PathPerms) : "");
			// The cipher goes through string.Format, which prints the array's type name rather
			// than its bytes.
			return string.Concat(new string[]
			{
				"channelId=",
				this.channelId,
				"\n",
				string.Format("desc={0}\nisDefault={1}\nisOwner={2}\nlanSyncCipher={3}\n", new object[]
				{
					this.desc,
					this.isDefault,
					this.isOwner,
					this.lanSyncCipher
				}),
				string.Format("magic={0}\nname={1}\nowner={2}\nownerNick={3}\n", new object[]
				{
					this.magic,
					this.name,
					this.owner,
					this.ownerNick
				}),
				string.Format("sandboxId={0}\nsyncState={1}\n", this.sandboxId, this.SyncState),
				string.Format("sandbox={0}\nusedSpace={1}\n", this.sandbox, this.usedSpace),
				"pathPerms=",
				pathPermsJson
			});
		}

		public void LoadLocalSandbox()
		{
			// A missing context, or a context without a Name, leaves the sandbox field as it was,
			// so an earlier location is not cleared.
			NSSandboxContext sandboxContext = Downstream.SandboxRegistry.SandboxRegistry.Instance.FindContextById(this.SandboxId);
			if (((sandboxContext != null) ? sandboxContext.Name : null) != null)
			{
				this.SetSyncLocation(sandboxContext.Name.LocalAbsPath);
			}
		}

		public string GetShareUrl()
		{
			// Both URLs are built from the id and magic pair alone, so they do not depend on
			// whether a local location is set.
			return WebUrlHelper.GetSyncFolderPubPageUrl(this.SandboxId, this.SandboxMagic);
		}

		public string GetWebAccessUrl()
		{
			return WebUrlHelper.GetBrowseFileUrl(this.SandboxId, this.SandboxMagic, "");
		}
	}
}
