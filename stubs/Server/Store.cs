// Stand-in for the client's cloud server (stubs/Server): the state it keeps, in memory.
// One account (the one the program was started with), its devices, sync folders with members and
// path ACLs, files and folders with every version, stored content (blocks, block lists, full
// objects), the per-folder event feed, share links, locks and traffic/storage metering.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace ServerStandIn
{
    class Account
    {
        public string UserName, Password, NickName, Token, Uid;
        public readonly HashSet<string> Devices = new HashSet<string>(StringComparer.Ordinal);
        public long TotalStorage = 10L << 30, FreeUpRate = 1L << 30, FreeDownRate = 3L << 30;
        public long UsedUp, UsedDown;
        public long SignUpMillis = Store.NowMillis();
        public string UserChannel => "user-" + Uid;
        public string Phone;
    }

    class ObjVersion
    {
        public long Version, Size, Mtime;
        public string Op, Hash, Content, Editor, EditorNick, AltPath, SrcMachine;
        public bool Deleted;
    }

    class Obj
    {
        public string Path;
        public bool IsDir, Deleted, Compressible;
        public long Version, Size, Mtime;
        public string Hash, Content, SrcMachine, TblId;
        public object ExAttr;
        public readonly List<ObjVersion> History = new List<ObjVersion>();
        public Obj Clone() => (Obj)MemberwiseClone();
    }

    class Ev
    {
        public long Id;
        public Obj Snapshot;
        public string Op, Editor, EditorNick;
    }

    class LockInfo { public string Owner, Machine; public long Stamp; }

    class PubLink
    {
        public string Key, Path;
        public long SandboxId;
        public int Acl, Version;
        public List<string> Aclist = new List<string>();
        public List<int> GroupIds = new List<int>();
        public bool DownloadDisabled, EnableUpload;
        public long Expire;
        public string Password;
        public List<string> Recipients = new List<string>();
    }

    class Sandbox
    {
        public long Id, Magic;
        public string Name, Desc, Owner, ChannelId;
        /// <summary>The folder's SandboxACL as the client sends it (signed, users, userNicks, groups).</summary>
        public JToken Acl;
        public bool IsDefault, DoNotSync;
        public byte[] LanCipher;
        public readonly Dictionary<string, int> Members = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, int> PathAcls = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, Obj> Objects = new Dictionary<string, Obj>(StringComparer.OrdinalIgnoreCase);
        public readonly List<Ev> Events = new List<Ev>();
        public readonly Dictionary<string, LockInfo> Locks = new Dictionary<string, LockInfo>(StringComparer.OrdinalIgnoreCase);
        public long LastVersion;
        /// <summary>Bumped when the folder's settings or ACLs change (part of its channel's etag).</summary>
        public long Serial;
        public long LatestEventId => Events.Count == 0 ? 0 : Events[Events.Count - 1].Id;
        public long UsedSpace => Objects.Values.Where(o => !o.IsDir && !o.Deleted).Sum(o => o.Size);
    }

    class Peer { public string Machine, LocalIp, PublicIp; public long Ts; }

    class Store
    {
        public readonly object Lock = new object();
        public readonly Account Account;
        public readonly List<Sandbox> Sandboxes = new List<Sandbox>();
        public readonly Dictionary<string, byte[]> Blobs = new Dictionary<string, byte[]>(StringComparer.Ordinal);
        public readonly Dictionary<string, List<string>> BlockLists = new Dictionary<string, List<string>>(StringComparer.Ordinal);
        public readonly Dictionary<string, PubLink> Links = new Dictionary<string, PubLink>(StringComparer.Ordinal);
        public readonly Dictionary<string, Dictionary<string, Peer>> ChannelPeers = new Dictionary<string, Dictionary<string, Peer>>();
        public readonly Dictionary<string, string> CopyTasks = new Dictionary<string, string>();
        public long UserChannelSerial = 1;
        long nextSandboxId = 1, lockStamp = 0;
        readonly RandomNumberGenerator rng = RandomNumberGenerator.Create();

        public Store(string user, string password)
        {
            Account = new Account {
                UserName = user, Password = password, NickName = user.Split('@')[0],
                Uid = Hex(Sha256(Encoding.UTF8.GetBytes("uid:" + user))).Substring(0, 16),
                // Derived from the account, so a restarted server still knows the token a client kept.
                Token = Convert.ToBase64String(Sha256(Encoding.UTF8.GetBytes("session:" + user + ":" + password)))
            };
            CreateSandbox("", "", new JObject { ["signed"] = 0 }, false, true);
        }

        public static long NowMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        public static long NowSeconds() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        public static byte[] Sha256(byte[] b) { using (var s = SHA256.Create()) return s.ComputeHash(b); }
        public static string Hex(byte[] b) => string.Concat(b.Select(x => x.ToString("x2")));

        public string NewKey(int bytes = 12)
        {
            var b = new byte[bytes];
            lock (rng) rng.GetBytes(b);
            return Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public Sandbox CreateSandbox(string name, string desc, JToken acl, bool doNotSync, bool isDefault)
        {
            var cipher = new byte[32];
            lock (rng) rng.GetBytes(cipher);
            var magicBytes = new byte[4];
            lock (rng) rng.GetBytes(magicBytes);
            long id = nextSandboxId++;
            var s = new Sandbox {
                Id = id, Magic = BitConverter.ToUInt32(magicBytes, 0) | 1, Name = name, Desc = desc, Acl = acl,
                DoNotSync = doNotSync, IsDefault = isDefault, Owner = Account.UserName,
                ChannelId = "snd-" + id.ToString("x"), LanCipher = cipher
            };
            s.Members[Account.UserName] = 4;
            Sandboxes.Add(s);
            UserChannelSerial++;
            return s;
        }

        public Sandbox FindSandbox(long id, long magic) => Sandboxes.FirstOrDefault(s => s.Id == id && s.Magic == magic);

        public static string Parent(string path)
        {
            int i = path.LastIndexOf('/');
            return i <= 0 ? "/" : path.Substring(0, i);
        }

        public static string Normalize(string path)
        {
            if (string.IsNullOrEmpty(path)) return "/";
            path = path.Replace('\\', '/');
            if (!path.StartsWith("/")) path = "/" + path;
            return path.Length > 1 ? path.TrimEnd('/') : path;
        }

        /// <summary>Applies one change to an object: a new version, a history entry and an event.</summary>
        public Obj Apply(Sandbox s, string path, bool isDir, string op, long size, string hash, string content,
            object exAttr, bool compressible, string machine, bool deleted, string altPath = null)
        {
            path = Normalize(path);
            // A missing parent folder is created first, so the feed lists it before its content.
            if (!deleted && Parent(path) != "/" && (!s.Objects.TryGetValue(Parent(path), out var parent) || parent.Deleted))
                Apply(s, Parent(path), true, "ADD", 0, null, null, null, false, machine, false);
            if (!s.Objects.TryGetValue(path, out var o))
            {
                o = new Obj { Path = path, IsDir = isDir };
                s.Objects[path] = o;
            }
            o.Path = path;
            o.IsDir = isDir;
            o.Version = ++s.LastVersion;
            o.Size = isDir ? 0 : size;
            o.Hash = isDir ? null : hash;
            o.Content = isDir ? null : content;
            o.ExAttr = exAttr ?? o.ExAttr;
            o.Compressible = compressible;
            o.SrcMachine = machine;
            o.Deleted = deleted;
            o.Mtime = NowSeconds();
            if (!isDir && !deleted && o.TblId == null) o.TblId = NewKey(8);
            o.History.Add(new ObjVersion {
                Version = o.Version, Size = o.Size, Mtime = o.Mtime, Op = op, Hash = o.Hash, Content = o.Content,
                Editor = Account.UserName, EditorNick = Account.NickName, AltPath = altPath, SrcMachine = machine, Deleted = deleted
            });
            AddEvent(s, o, op);
            return o;
        }

        public void AddEvent(Sandbox s, Obj o, string op)
        {
            s.Events.Add(new Ev { Id = s.LatestEventId + 1, Snapshot = o.Clone(), Op = op, Editor = Account.UserName, EditorNick = Account.NickName });
            Monitor.PulseAll(Lock);
        }

        public long NextLockStamp() => ++lockStamp;

        public long UsedStorage => Sandboxes.Sum(s => s.UsedSpace);

        public void TouchPeer(string channel, string machine, string localIp, string publicIp)
        {
            if (!ChannelPeers.TryGetValue(channel, out var peers)) ChannelPeers[channel] = peers = new Dictionary<string, Peer>();
            if (!peers.TryGetValue(machine ?? "", out var p) || p.LocalIp != localIp || p.PublicIp != publicIp)
            {
                peers[machine ?? ""] = new Peer { Machine = machine, LocalIp = localIp, PublicIp = publicIp, Ts = NowMillis() };
                Monitor.PulseAll(Lock);
            }
        }

        /// <summary>
        /// Block and object names are Base64 of the same record, sent URL-safe (query, block lists) or
        /// plain (JSON): both are kept under the plain form.
        /// </summary>
        public static string Norm(string name)
        {
            if (name == null) return null;
            name = name.Trim().Replace('-', '+').Replace('_', '/');
            return name.Length % 4 == 0 ? name : name.PadRight(name.Length + 4 - name.Length % 4, '=');
        }

        public void PutBlob(string name, byte[] data) => Blobs[Norm(name)] = data;
        public bool HasBlob(string name) => name != null && Blobs.ContainsKey(Norm(name));
        public bool HasBlockList(string name) => name != null && BlockLists.ContainsKey(Norm(name));
        public void PutBlockList(string name, List<string> blocks) => BlockLists[Norm(name)] = blocks;

        /// <summary>Stores content under a new name of its own (hex, the same in either Base64 form).</summary>
        public string NewBlob(byte[] data, bool delta = false)
        {
            var b = new byte[12];
            lock (rng) rng.GetBytes(b);
            var name = (delta ? "dlta" : "full") + Hex(b);
            Blobs[name] = data;
            return name;
        }

        /// <summary>
        /// The block names of a block list body, in order. The separator the client puts between them
        /// is a hidden string, so the names are found as the stored blocks they name.
        /// </summary>
        public List<string> ParseBlockList(string body)
        {
            var lengths = new HashSet<int> { 54, 56 };
            var names = new List<string>();
            for (int i = 0; i < body.Length;)
            {
                var hit = lengths.Where(l => i + l <= body.Length).Select(l => body.Substring(i, l)).FirstOrDefault(HasBlob);
                if (hit == null) { i++; continue; }
                names.Add(Norm(hit));
                i += hit.Length;
            }
            return names;
        }

        /// <summary>The 40-byte record a block or block-list name stands for (SHA-256 + big-endian length), or null.</summary>
        public static byte[] Record(string name)
        {
            try
            {
                var b = Convert.FromBase64String(Norm(name));
                return b.Length == 40 ? b : null;
            }
            catch (FormatException) { return null; }
        }

        public static long RecordLength(byte[] rec)
        {
            long n = 0;
            for (int i = 32; i < 40; i++) n = (n << 8) | rec[i];
            return n;
        }

        /// <summary>Content of an object: a stored full object, or the blocks of its block list joined.</summary>
        public byte[] Content(string name)
        {
            if (name == null) return new byte[0];
            name = Norm(name);
            if (Blobs.TryGetValue(name, out var b)) return b;
            if (BlockLists.TryGetValue(name, out var list))
                return list.SelectMany(x => Blobs.TryGetValue(x, out var blk) ? blk : new byte[0]).ToArray();
            return null;
        }
    }
}
