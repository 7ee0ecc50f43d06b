// Stand-in for the client's cloud server (stubs/Server): the calls, one handler each, written from
// the client's requests (RenleniaRequest, 016 and 017) and the reply types it parses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace ServerStandIn
{
    class Api
    {
        const int PageSize = 500;
        static readonly TimeSpan PollWait = TimeSpan.FromSeconds(60);
        readonly Store st;
        readonly Dictionary<string, Action<Req>> routes;
        // Calls that need no session: sign-in family, comet server, static files, hand-out URLs.
        static readonly HashSet<string> Open = new HashSet<string> {
            "/cmd/desktopLoginV1", "/cmd/loginV2", "/cmd/logInByWebAssistance", "/cmd/sendTfSms", "/cmd/getCaptchaV2",
            "/cmd/getLoginCaptchaV2", "/cmd/signupV3", "/cmd/signupV4", "/cmd/verifyEmailV2", "/cmd/verifyEmailV3",
            "/cmd/sendVerifyRegPhoneMsgV2", "/cmd/sendVerifyRegPhoneMsgV3", "/cmd/verifyRegPhoneV3", "/cmd/getEtpConfV1",
            "/cmd/copyProgressV1", "/subscribeV2", "/httpPingV1"
        };

        public Api(Store store)
        {
            st = store;
            routes = new Dictionary<string, Action<Req>>(StringComparer.Ordinal) {
                ["/cmd/desktopLoginV1"] = Login, ["/cmd/loginV2"] = Login, ["/cmd/logInByWebAssistance"] = LoginByToken,
                ["/cmd/sendTfSms"] = r => { CheckCredentials(r); r.Send("{}"); },
                ["/cmd/signupV3"] = Signup, ["/cmd/signupV4"] = Signup,
                ["/cmd/verifyEmailV2"] = VerifyEmail, ["/cmd/verifyEmailV3"] = VerifyEmail,
                ["/cmd/sendVerifyRegPhoneMsgV2"] = r => r.NoContent(), ["/cmd/sendVerifyRegPhoneMsgV3"] = r => r.NoContent(),
                ["/cmd/sendVerifyPhoneMsgV2"] = r => r.NoContent(),
                ["/cmd/verifyPhoneV1"] = VerifyPhone, ["/cmd/verifyPhoneV2"] = VerifyPhone, ["/cmd/verifyRegPhoneV3"] = r => r.NoContent(),
                ["/cmd/attachMachineV1"] = r => Machine(r, true), ["/cmd/dettachMachineV1"] = r => Machine(r, false),
                ["/cmd/getUserInfoV2"] = UserInfo, ["/cmd/getUserInfoV3"] = UserInfo, ["/cmd/getMetering"] = Metering,
                ["/cmd/createSandboxV1"] = CreateSandbox, ["/cmd/updateSandboxV1"] = UpdateSandbox,
                ["/cmd/getSandboxDetailV1"] = SandboxDetail, ["/cmd/deleteSandboxV1"] = DeleteSandbox,
                ["/cmd/getSandboxPathPerms"] = PathPerms, ["/cmd/getPathAclBySubAdmin"] = GetPathAcl,
                ["/cmd/updatePathAclBySubAdmin"] = UpdatePathAcl,
                ["/cmd/getContactsV1"] = r => r.Send(new { contacts = new object[0], groups = new object[0] }),
                ["/cmd/browseTeamGroupsV1"] = r => r.Send(new { groups = new object[0], users = new object[0] }),
                ["/cmd/writeObjectMetaV1"] = WriteMeta, ["/cmd/moveObjectsUnderDirV1"] = MoveDir,
                ["/mcmd/createFile"] = CreateSpecialFile, ["/cmd/createShortcutV1"] = CreateShortcut,
                ["/cmd/checkBlockListV1"] = r => Check(r, true), ["/cmd/checkBlockV1"] = r => Check(r, false),
                ["/cmd/storeBlockV1"] = StoreBlock, ["/cmd/storeBlockListV1"] = StoreBlockList,
                ["/cmd/storeFullObjectV1"] = StoreFull, ["/cmd/storeMMediaV1"] = StoreMedia,
                ["/cmd/storeDeltaObjectV1"] = r => { Sb(r); CountUp(r.Body.Length); r.Send(new { name = st.NewBlob(r.Body, true) }); },
                ["/cmd/getObjectV1"] = GetObject, ["/cmd/listDirV1"] = ListDir,
                ["/cmd/getMetaDataV1"] = GetMeta, ["/cmd/batchGetMetaDataV2"] = GetMeta,
                ["/cmd/getEventsV4"] = GetEvents, ["/cmd/getLatestEventIdV1"] = r => r.Send(new { eventId = Sb(r).LatestEventId }),
                ["/subscribeV2"] = Subscribe, ["/httpPingV1"] = r => r.NoContent(),
                ["/cmd/pubObjectV1"] = Publish, ["/cmd/getPubObjectV2"] = GetPublished, ["/cmd/getPubObjectByKey"] = GetPublishedByKey,
                ["/cmd/pubObjectByEmailV1"] = PublishByEmail,
                ["/cmd/browseVersionsV1"] = BrowseVersions, ["/cmd/restoreFilesV1"] = Restore,
                ["/cmd/getIdenticialObjectVersionV1"] = IdenticalVersion, ["/cmd/updateFileLockV1"] = FileLock,
                ["/cmd/submitUniversalCopyV1"] = Copy, ["/cmd/copyProgressV1"] = CopyProgress,
                ["/cmd/officeEditLink"] = r => r.Send(new { url = WebEditUrl(r, "edit") }),
                ["/cmd/getDiscussObjectInfo"] = r => r.Send(new { url = WebEditUrl(r, "discuss") }),
                ["/cmd/getEtpConfV1"] = r => r.Send(new { }),
                ["/cmd/reportMassDeletionV1"] = r => r.NoContent(), ["/cmd/logOpenFileEvents"] = r => r.NoContent(),
                ["/cmd/logAppActivityEvents"] = r => r.NoContent(),
                ["/cmd/search/run"] = Search,
                ["/mcmd/getThumbnail"] = r => throw new ApiError(404, "ObjectNotFound", "the stand-in renders no thumbnails"),
                ["/cmd/getEmbImgSig"] = r => throw new ApiError(404, "ObjectNotFound", "the stand-in reads no embedded images"),
                ["/cmd/batchGetEmbImgSig"] = r => throw new ApiError(404, "ObjectNotFound", "the stand-in reads no embedded images"),
                // Trials and team upgrades are billing: the stand-in refuses them.
                ["/mcmd/applyTrial"] = r => throw new ApiError(403, "DisabledForFreeUser"),
                ["/mcmd/startTeamFreeTrial"] = r => throw new ApiError(403, "DisabledForFreeUser"),
                ["/cmd/getBadgeServerTokenV1"] = r => r.Send(new { token = st.NewKey(16), expireMillsSinceEpoch = Store.NowMillis() + 3600_000 }),
                ["/static/exe/latestVersion"] = r => r.Send(new object[0]),
                ["/static/exe/lightapp/exe/latestVersion"] = r => r.Send(new object[0]),
                ["/static/others/AppLockedFilesBlackList.txt"] = r => { r.ContentType = "text/plain; charset=UTF-8"; r.Reply = new byte[0]; },
            };
        }

        public void Dispatch(Req r)
        {
            var path = r.Path;
            if (path.StartsWith("/p/")) { PubDownload(r); return; }
            if (path.StartsWith("/webedit/")) { WebEdit(r); return; }
            if (!routes.TryGetValue(path, out var h)) throw new ApiError(404, "IllegalArgument", "no such call: " + path);
            lock (st.Lock)
            {
                if (!Open.Contains(path) && !IsSession(r.Ctx.Request.Headers["Authorization"]))
                    throw new ApiError(401, "UnAuthorized", "no valid session");
                h(r);
            }
        }

        /// <summary>
        /// The client sends its session as Base64(user) "-" Base64(machine) ":" token
        /// (RenleniaRequestHelper.GetAuthorizationHeader); the user must be the account and the token
        /// its session token. A bare token is taken as well.
        /// </summary>
        bool IsSession(string auth)
        {
            if (auth == null) return false;
            int colon = auth.IndexOf(':');
            if (colon < 0) return auth == st.Account.Token;
            var user = Req.DecodeText(auth.Substring(0, colon).Split('-')[0]);
            return auth.Substring(colon + 1) == st.Account.Token
                && string.Equals(user, st.Account.UserName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The machine of the session header (null without one): the source a real server names in each event.</summary>
        static string SessionMachine(Req r)
        {
            var auth = r.Ctx.Request.Headers["Authorization"];
            int colon = auth?.IndexOf(':') ?? -1, dash = colon < 0 ? -1 : auth.IndexOf('-');
            return dash < 0 || dash > colon ? null : Req.DecodeText(auth.Substring(dash + 1, colon - dash - 1));
        }

        // ---- account, sign-in and devices ----

        void CheckCredentials(Req r)
        {
            var user = Req.DecodeText(r.Str("username", "userName"));
            var pwd = Req.DecodeText(r.Str("passwd", "password"));
            if (!string.Equals(user, st.Account.UserName, StringComparison.OrdinalIgnoreCase))
                throw new ApiError(401, "NoSuchUser");
            if (pwd != st.Account.Password) throw new ApiError(401, "AuthenticationFailed");
        }

        void Login(Req r)
        {
            CheckCredentials(r);
            r.Send(new { token = st.Account.Token, userName = st.Account.UserName });
        }

        void LoginByToken(Req r)
        {
            if (r.Str("token") != st.Account.Token) throw new ApiError(401, "AuthenticationFailed");
            r.Send(new { token = st.Account.Token, userName = st.Account.UserName });
        }

        void Signup(Req r)
        {
            var user = r.Str("username", "userName");
            throw new ApiError(409, "UserExisted", "the stand-in serves only the account it was started with; " + user + " cannot be created");
        }

        void VerifyEmail(Req r)
        {
            var email = r.Str("email");
            r.Send(new { exists = string.Equals(email, st.Account.UserName, StringComparison.OrdinalIgnoreCase) });
        }

        void VerifyPhone(Req r)
        {
            st.Account.Phone = r.Str("phoneNumber", "verifyPhoneNumber", "phone");
            r.NoContent();
        }

        void Machine(Req r, bool attach)
        {
            var machine = Req.DecodeText(r.Str("machineName"));
            if (attach) st.Account.Devices.Add(machine); else st.Account.Devices.Remove(machine);
            st.UserChannelSerial++;
            r.NoContent();
        }

        object SandboxInfo(Sandbox s) => new {
            caps = Caps(s, "/"), exclusiveUser = s.Members.Count == 1, lanSyncCipher = s.LanCipher, channelId = s.ChannelId,
            sandboxId = s.Id, magic = s.Magic, isDefault = s.IsDefault, isOwner = s.Owner == st.Account.UserName,
            owner = s.Owner, ownerNick = st.Account.NickName, name = s.Name, desc = s.Desc, usedSpace = s.UsedSpace,
            canSync = !s.DoNotSync, doNotSync = s.DoNotSync, pathPerms = PermList(s), decoupled = false
        };

        void UserInfo(Req r)
        {
            var a = st.Account;
            r.Send(new {
                nickName = a.NickName, userChannel = a.UserChannel, isPaidUser = false, isInTeam = false,
                accountExpireLeftTime = 0L, usedUpRate = a.UsedUp, freeUpRate = a.FreeUpRate, usedDownRate = a.UsedDown,
                freeDownRate = a.FreeDownRate, usedStorageSize = st.UsedStorage, totalStorageSize = a.TotalStorage,
                onlineEdit = true, webdomain = r.Host, cometSubServer = r.Host, cometUseHttps = false, language = "en",
                phoneVerified = a.Phone != null, forcePasscode = false, shareOutOfTeam = true, freeTrialTeam = false,
                remoteWipe = false, altEps = new object[0], sandboxes = st.Sandboxes.Select(SandboxInfo).ToList(),
                rateResetLeftMills = RateResetLeft(), tfAuthEnabled = false, enableDriver = false, servicePlan = 0,
                uid = a.Uid, signUpTimeInMills = a.SignUpMillis, enableAtomicDirMove = true, devices = a.Devices.ToList()
            });
        }

        static long RateResetLeft()
        {
            var now = DateTime.UtcNow;
            return (long)(new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Utc).AddMonths(1) - now).TotalMilliseconds;
        }

        void Metering(Req r)
        {
            var a = st.Account;
            r.Send(new {
                usedStorageSize = st.UsedStorage, totalStorageSize = a.TotalStorage, freeDownRate = a.FreeDownRate,
                freeUpRate = a.FreeUpRate, usedUpRate = a.UsedUp, usedDownRate = a.UsedDown, isPaidUser = false,
                isInTeam = false, accountExpireLeftTime = 0L, rateResetLeftMills = RateResetLeft()
            });
        }

        // ---- sync folders, members and ACLs ----

        Sandbox Sb(Req r)
        {
            var s = st.FindSandbox(r.Hex("sndId"), r.Hex("sndMagic"));
            if (s == null) throw new ApiError(404, "SandboxNotFound");
            return s;
        }

        /// <summary>Caps of the account on a path: the nearest path ACL above it, else its folder membership (SandboxPermission index).</summary>
        static int Caps(Sandbox s, string path)
        {
            int[] permToCaps = { 0, 3, 4, 7, 15, 1 };
            for (var p = Store.Normalize(path); ; p = Store.Parent(p))
            {
                if (s.PathAcls.TryGetValue(p, out var acl)) return permToCaps[Math.Max(0, Math.Min(5, acl))];
                if (p == "/") break;
            }
            return permToCaps[s.Members.Values.DefaultIfEmpty(0).Max()];
        }

        /// <summary>The root with the folder's caps first, then each path with an ACL of its own.</summary>
        static List<object> PermList(Sandbox s) =>
            new[] { "/" }.Concat(s.PathAcls.Keys.Where(p => p != "/")).Select(p => (object)new { path = p, caps = Caps(s, p) }).ToList();

        static void RequireCaps(Sandbox s, string path, int caps)
        {
            if ((Caps(s, path) & caps) != caps) throw new ApiError(403, "SandboxAccessDenied", "no right on " + path);
        }

        void CreateSandbox(Req r)
        {
            if (st.Sandboxes.Count >= 100) throw new ApiError(403, "TooManySandboxes");
            var s = st.CreateSandbox(r.Str("name") ?? "", r.Str("desc", "description") ?? "", r.Field("acl", "aclId"), r.Bool("doNotSync"), false);
            r.Send(SandboxInfo(s));
        }

        void UpdateSandbox(Req r)
        {
            var s = Sb(r);
            RequireCaps(s, "/", 8);
            s.Name = r.Str("name") ?? s.Name;
            s.Desc = r.Str("desc", "description") ?? s.Desc;
            s.Acl = r.Field("acl", "aclId") ?? s.Acl;
            if (r.Field("doNotSync") != null) s.DoNotSync = r.Bool("doNotSync");
            s.Serial++;
            st.UserChannelSerial++;
            Monitor.PulseAll(st.Lock);
            r.Send(SandboxInfo(s));
        }

        void SandboxDetail(Req r)
        {
            var s = Sb(r);
            r.Send(new {
                isPhotoBucket = false, pathAcls = s.PathAcls.Select(kv => new { acl = kv.Value, path = kv.Key }).ToList(),
                desc = s.Desc, acl = s.Acl, isDefault = s.IsDefault, exclusive = s.Members.Count == 1, name = s.Name,
                owner = s.Owner, isOwner = s.Owner == st.Account.UserName, usedStorage = s.UsedSpace,
                permission = s.Members.Values.DefaultIfEmpty(0).Max(), doNotSync = s.DoNotSync, ownerNickName = st.Account.NickName
            });
        }

        void DeleteSandbox(Req r)
        {
            var s = Sb(r);
            if (s.IsDefault) throw new ApiError(403, "OperationNotAllowed", "the default sync folder stays");
            RequireCaps(s, "/", 8);
            st.Sandboxes.Remove(s);
            st.UserChannelSerial++;
            Monitor.PulseAll(st.Lock);
            r.Send("{}");
        }

        void PathPerms(Req r) => r.Send(new { pathPerms = PermList(Sb(r)) });

        void GetPathAcl(Req r)
        {
            var s = Sb(r);
            var path = Store.Normalize(r.Str("path"));
            s.PathAcls.TryGetValue(path, out var acl);
            r.Send(new { path, acl });
        }

        void UpdatePathAcl(Req r)
        {
            var s = Sb(r);
            RequireCaps(s, "/", 8);
            s.PathAcls[Store.Normalize(r.Str("path"))] = (int)r.Long(0, "acl", "aclId");
            s.Serial++;
            st.UserChannelSerial++;
            Monitor.PulseAll(st.Lock);
            r.Send("{}");
        }

        // ---- files and folders ----

        object Bean(Obj o, long id = 0, Ev ev = null) => new {
            id, path = Encoding.UTF8.GetBytes(o.Path), objectType = o.IsDir ? "dir" : "file", version = o.Version,
            size = o.Size, hash = o.Hash, deleted = o.Deleted, compressible = o.Compressible, srcMachineName = o.SrcMachine,
            exAttr = o.ExAttr, auxInfo = (object)null, tblId = o.TblId, image = false, timestamp = o.Mtime,
            editorAccount = ev?.Editor ?? "", editorNickName = ev?.EditorNick ?? "", opType = ev?.Op ?? ""
        };

        Obj Live(Sandbox s, string path)
        {
            if (s.Objects.TryGetValue(Store.Normalize(path), out var o) && !o.Deleted) return o;
            throw new ApiError(404, "ObjectNotFound", path);
        }

        void CheckNameFree(Sandbox s, string path, string except = null)
        {
            if (s.Objects.TryGetValue(path, out var o) && !o.Deleted && !string.Equals(o.Path, except, StringComparison.OrdinalIgnoreCase)
                && !o.Path.Equals(path, StringComparison.Ordinal))
                throw new ApiError(409, "DuplicateName", path);
        }

        void CheckLock(Sandbox s, string path, string machine)
        {
            if (s.Locks.TryGetValue(path, out var l) && l.Machine != machine)
                throw new ApiError(423, "FileBeingLocked", path + " is locked by " + l.Owner);
        }

        /// <summary>/cmd/writeObjectMetaV1: add, edit, rename, move, copy, delete, overwrite of one object.</summary>
        void WriteMeta(Req r) => r.Send(new { version = WriteOne(Sb(r), (JObject)r.Json, r) });

        long WriteOne(Sandbox s, JObject j, Req r)
        {
            string F(string n) => j.TryGetValue(n, StringComparison.OrdinalIgnoreCase, out var v) && v.Type != JTokenType.Null ? v.ToString() : null;
            var path = Req.DecodePath(F("path"));
            var op = (F("operation") ?? "").ToLowerInvariant();
            var isDir = (F("objectType") ?? "file").StartsWith("dir", StringComparison.OrdinalIgnoreCase);
            var orig = Req.DecodePath(F("origPath"));
            var machine = Req.DecodeText(F("initiator")) ?? SessionMachine(r);
            bool compressible = F("compressible") == "True" || F("compressible") == "true";
            var exAttr = j["exAttr"]?.Type == JTokenType.Object ? j["exAttr"].ToObject<object>() : null;
            if (path == null || path == "/") throw new ApiError(400, "InvalidObjectMetaData", "path");
            RequireCaps(s, path, 4);
            long version = long.TryParse(F("version"), out var v0) ? v0 : 0;
            switch (op)
            {
                case "add":
                case "edit":
                case "overwrite":
                {
                    s.Objects.TryGetValue(path, out var cur);
                    if (op == "add" && cur != null && !cur.Deleted && cur.IsDir != isDir) throw new ApiError(409, "DuplicateName", path);
                    if (op == "edit" && cur != null && !cur.Deleted && version != 0 && version != cur.Version)
                        throw new ApiError(409, "ConcurrentUpdate", path + " is at version " + cur.Version);
                    if (cur != null && cur.IsDir && isDir && !cur.Deleted) return cur.Version;
                    CheckLock(s, path, machine);
                    string content = null;
                    long size = 0;
                    var hash = F("hash");
                    if (!isDir)
                    {
                        content = F("fullObject") ?? F("blockList");
                        // Deltas are stored but not applied (their format is the client's rdiff): the
                        // client's own answer to this code is to send the whole content next time.
                        if (content == null && F("deltaObject") != null) throw new ApiError(400, "DeltaObjectNotAccepted", "the stand-in applies no deltas");
                        var data = st.Content(content);
                        if (data == null) throw new ApiError(404, "BlockListNotFound", "content " + content);
                        size = data.Length;
                        if (st.UsedStorage - (cur != null && !cur.Deleted ? cur.Size : 0) + size > st.Account.TotalStorage)
                            throw new ApiError(403, "StorageSpaceExhausted");
                    }
                    return st.Apply(s, path, isDir, cur == null || cur.Deleted ? "ADD" : "EDIT", size, hash, content, exAttr, compressible, machine, false).Version;
                }
                case "delete":
                {
                    var o = Live(s, path);
                    CheckLock(s, path, machine);
                    foreach (var child in s.Objects.Values.Where(c => !c.Deleted && c.Path.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase)).ToList())
                        st.Apply(s, child.Path, child.IsDir, "DELETE", child.Size, child.Hash, child.Content, child.ExAttr, child.Compressible, machine, true);
                    return st.Apply(s, path, o.IsDir, "DELETE", o.Size, o.Hash, o.Content, o.ExAttr, o.Compressible, machine, true).Version;
                }
                case "rename":
                case "move":
                case "copy":
                {
                    if (orig == null) throw new ApiError(400, "InvalidObjectMetaData", "origPath");
                    var src = Live(s, orig);
                    CheckNameFree(s, path, op == "copy" ? null : orig);
                    if (op != "copy") CheckLock(s, orig, machine);
                    long result = 0;
                    var moved = s.Objects.Values.Where(c => !c.Deleted && (c == src || c.Path.StartsWith(src.Path + "/", StringComparison.OrdinalIgnoreCase))).OrderBy(c => c.Path.Length).ToList();
                    foreach (var c in moved)
                    {
                        var to = path + c.Path.Substring(src.Path.Length);
                        var n = st.Apply(s, to, c.IsDir, op.ToUpperInvariant(), c.Size, c.Hash, c.Content, c.ExAttr, c.Compressible, machine, false, c.Path);
                        // A renamed or moved file keeps its history under the new name.
                        if (op != "copy" && n != c) n.History.InsertRange(0, c.History);
                        if (c == src) result = n.Version;
                    }
                    if (op != "copy")
                        foreach (var c in moved.AsEnumerable().Reverse())
                            if (!string.Equals(path + c.Path.Substring(src.Path.Length), c.Path, StringComparison.OrdinalIgnoreCase))
                                st.Apply(s, c.Path, c.IsDir, "DELETE", c.Size, c.Hash, c.Content, c.ExAttr, c.Compressible, machine, true);
                    return result;
                }
                default:
                    throw new ApiError(400, "InvalidObjectMetaData", "operation " + op);
            }
        }

        /// <summary>/cmd/moveObjectsUnderDirV1: a batch of metadata writes, one result each.</summary>
        void MoveDir(Req r)
        {
            var s = Sb(r);
            var results = new List<object>();
            foreach (JObject j in (JArray)r.Json["metaDataRequests"] ?? new JArray())
            {
                var v = WriteOne(s, j, r);
                var p = Req.DecodePath(j["path"]?.ToString());
                results.Add(new { version = v, path = p, deleted = (j["operation"]?.ToString() ?? "") == "delete" });
            }
            r.Send(new { responses = results });
        }

        void CreateSpecialFile(Req r)
        {
            var s = Sb(r);
            var path = Store.Normalize(r.Str("destPath"));
            var name = st.NewBlob(new byte[0]);
            r.Send(new { version = st.Apply(s, path, false, "ADD", 0, null, name, null, false, SessionMachine(r), false).Version });
        }

        void CreateShortcut(Req r)
        {
            var s = Sb(r);
            var dest = Store.Normalize(r.Str("destPath"));
            var target = Encoding.UTF8.GetBytes("[InternetShortcut]\r\nURL=http://" + r.Host + "/browse/" + s.Id.ToString("x") + dest + "\r\n");
            var name = st.NewBlob(target);
            var file = dest + ".url";
            st.Apply(s, file, false, "ADD", target.Length, null, name, null, false, SessionMachine(r), false);
            r.Send(new { shortcutName = file.Substring(file.LastIndexOf('/') + 1) });
        }

        // ---- content: blocks, block lists, full objects ----

        void Check(Req r, bool list)
        {
            var name = r.Str("name");
            if (list ? !st.HasBlockList(name) : !st.HasBlob(name))
                throw new ApiError(404, list ? "BlockListNotFound" : "BlockNotFound", name);
            r.NoContent();
        }

        void CountUp(long n)
        {
            if (st.Account.UsedUp + n > st.Account.FreeUpRate) throw new ApiError(403, "TrafficRateExhausted");
            st.Account.UsedUp += n;
        }

        void StoreBlock(Req r)
        {
            CountUp(r.Body.Length);
            // A block is named by its record: the SHA-256 and the length of its bytes.
            var rec = Store.Record(r.Str("name"));
            if (rec != null && (Store.RecordLength(rec) != r.Body.Length || !Store.Sha256(r.Body).SequenceEqual(rec.Take(32))))
                throw new ApiError(400, "BlockNotValid", "block content does not match its name");
            st.PutBlob(r.Str("name"), r.Body);
            r.NoContent();
        }

        void StoreBlockList(Req r)
        {
            var blocks = st.ParseBlockList(r.BodyText);
            // The list is named by the SHA-256 of its block records and the total length; an empty
            // list (empty file) has an all-zero hash.
            var rec = Store.Record(r.Str("name"));
            if (rec != null)
            {
                var records = blocks.SelectMany(Store.Record).ToArray();
                var hash = blocks.Count == 0 ? new byte[32] : Store.Sha256(records);
                if (!hash.SequenceEqual(rec.Take(32)) || blocks.Sum(b => (long)st.Content(b).Length) != Store.RecordLength(rec))
                    throw new ApiError(400, "BlockListNotValid", "the list names other blocks than the stored ones");
            }
            else if (blocks.Count == 0 && r.Body.Length > 0) throw new ApiError(400, "BlockListNotValid", "no stored block named in the list");
            st.PutBlockList(r.Str("name"), blocks);
            r.NoContent();
        }

        void StoreFull(Req r)
        {
            Sb(r);
            CountUp(r.Body.Length);
            var size = r.Long(-1, "size");
            if (size >= 0 && size != r.Body.Length) throw new ApiError(400, "InvalidObject", "size " + r.Body.Length + " != " + size);
            r.Send(new { name = st.NewBlob(r.Body) });
        }

        void StoreMedia(Req r)
        {
            Sb(r);
            CountUp(r.Body.Length);
            var name = r.Str("blockList");
            if (name == null) name = st.NewBlob(r.Body); else st.PutBlob(name, r.Body);
            r.Send(new { name });
        }

        byte[] VersionContent(Sandbox s, string path, long version)
        {
            if (!s.Objects.TryGetValue(path, out var o)) throw new ApiError(404, "ObjectNotFound", path);
            var v = version > 0 ? o.History.LastOrDefault(h => h.Version == version) : o.History.LastOrDefault();
            if (v == null || (version <= 0 && o.Deleted) || o.IsDir) throw new ApiError(404, "ObjectNotFound", path + "@" + version);
            return st.Content(v.Content) ?? throw new ApiError(404, "ObjectNotFound", "content of " + path);
        }

        void GetObject(Req r)
        {
            var s = Sb(r);
            var path = r.PathField("path");
            RequireCaps(s, path, 2);
            var data = VersionContent(s, path, r.Long(0, "version"));
            long start = r.Long(0, "start"), end = r.Long(0, "end");
            if (end > start) data = data.Skip((int)start).Take((int)(Math.Min(end, data.Length) - start)).ToArray();
            if (st.Account.UsedDown + data.Length > st.Account.FreeDownRate) throw new ApiError(403, "TrafficRateExhausted");
            st.Account.UsedDown += data.Length;
            r.ContentType = "application/octet-stream";
            r.Reply = data;
        }

        void ListDir(Req r)
        {
            var s = Sb(r);
            var dir = Store.Normalize(r.Str("path"));
            if (dir != "/") Live(s, dir);
            var marker = r.Str("marker");
            var type = r.Str("type", "contentType");
            var children = s.Objects.Values.Where(o => !o.Deleted && Store.Parent(o.Path).Equals(dir, StringComparison.OrdinalIgnoreCase) && o.Path != "/")
                .Where(o => type == null || (type.StartsWith("dir") ? o.IsDir : type != "file" || !o.IsDir))
                .OrderBy(o => o.Path, StringComparer.Ordinal)
                .Where(o => marker == null || string.CompareOrdinal(o.Path, Req.DecodePath(marker)) > 0).ToList();
            if (children.Count > PageSize) r.Header("x-more-data", "true");
            r.Lines(children.Take(PageSize).Select(o => Bean(o)));
        }

        /// <summary>getMetaDataV1 / batchGetMetaDataV2: one path, or a newline list (deflated when long); one JSON line per object.</summary>
        void GetMeta(Req r)
        {
            var s = Sb(r);
            var paths = r.BodyText.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(Store.Normalize).ToList();
            if (paths.Count <= 1)
            {
                var p = paths.FirstOrDefault() ?? "/";
                if (!s.Objects.TryGetValue(p, out var o)) throw new ApiError(404, "ObjectNotFound", p);
                r.Lines(new[] { Bean(o) });
                return;
            }
            r.Lines(paths.Where(s.Objects.ContainsKey).Select(p => Bean(s.Objects[p])));
        }

        // ---- events and long poll ----

        void GetEvents(Req r)
        {
            var s = Sb(r);
            var from = r.Long(0, "fromEventId", "eventId", "eventID");
            var page = s.Events.Where(e => e.Id > from).Take(PageSize).ToList();
            var last = page.Count > 0 ? page[page.Count - 1].Id : Math.Max(from, 0);
            r.Header("x-latest-event", last.ToString());
            if (s.LatestEventId > last) r.Header("x-more-data", "true");
            r.Lines(page.Select(e => Bean(e.Snapshot, e.Id, e)));
        }

        string Etag(string channel)
        {
            if (channel == st.Account.UserChannel) return "u" + st.UserChannelSerial;
            var s = st.Sandboxes.FirstOrDefault(x => x.ChannelId == channel);
            return s == null ? null : "e" + s.LatestEventId + "-" + s.Serial;
        }

        /// <summary>/subscribeV2 (comet): waits until a channel's etag differs from the one the client
        /// holds or another machine joined it; 304 when nothing changed within the wait.</summary>
        void Subscribe(Req r)
        {
            var machine = r.Str("machineName");
            var localIp = r.Str("peerIp", "localIp", "localIP");
            var publicIp = r.Ctx.Request.RemoteEndPoint?.Address.ToString();
            var subs = (JArray)(r.Field("channelRequests", "subscribeList", "subscriptions") as JArray) ?? new JArray();
            foreach (JObject c in subs) st.TouchPeer(c["channelId"]?.ToString(), machine, localIp, publicIp);
            var deadline = DateTime.UtcNow + PollWait;
            while (true)
            {
                var changed = new List<object>();
                foreach (JObject c in subs)
                {
                    var id = c["channelId"]?.ToString();
                    var held = (c["notifyETag"] ?? c["preETag"] ?? c["preEtag"])?.ToString();
                    long peerTs = (long?)(c["peerTs"] ?? c["preReqTs"]) ?? 0;
                    var etag = Etag(id);
                    if (etag == null) continue;
                    st.ChannelPeers.TryGetValue(id, out var peers);
                    var others = (peers ?? new Dictionary<string, Peer>()).Values.Where(p => p.Machine != machine).ToList();
                    long newestPeer = others.Select(p => p.Ts).DefaultIfEmpty(0).Max();
                    bool notify = held != etag, newPeers = newestPeer > peerTs;
                    if (notify || newPeers)
                        changed.Add(new {
                            channelId = id, hasNotification = notify, notifyETag = etag, hasNewPeers = newPeers,
                            peerTs = newPeers ? newestPeer : peerTs,
                            peerList = others.Select(p => new { machineName = p.Machine, publicIP = IpBytes(p.PublicIp), localIP = IpBytes(p.LocalIp) })
                        });
                }
                if (changed.Count > 0) { r.Send(new { notModified = false, publicIP = IpBytes(publicIp), channels = changed }); return; }
                var left = deadline - DateTime.UtcNow;
                if (left <= TimeSpan.Zero) { r.Status = 304; return; }
                Monitor.Wait(st.Lock, left);
            }
        }

        /// <summary>Addresses travel as the Base64 of their raw bytes (the client's IpAddressConverter).</summary>
        static byte[] IpBytes(string ip) => System.Net.IPAddress.TryParse(ip ?? "", out var a) ? a.GetAddressBytes() : null;

        /// <summary>/cmd/search/run?q=: names containing the text, grouped by sync folder.</summary>
        void Search(Req r)
        {
            var q = r.Str("q") ?? "";
            r.Send(new {
                results = st.Sandboxes.Select(s => new {
                    resultType = "sandbox", sndId = s.Id, itemsFiltered = false,
                    items = s.Objects.Values.Where(o => !o.Deleted && o.Path != "/" && o.Path.Substring(o.Path.LastIndexOf('/') + 1).IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0)
                        .Select(o => new { path = o.Path, isDir = o.IsDir, mtime = o.Mtime * 1000 }).ToList()
                }).Where(x => x.items.Count > 0).ToList()
            });
        }

        // ---- share links ----

        object LinkInfo(PubLink l, Req r) => new {
            url = "http://" + r.Host + "/p/" + l.Key, version = l.Version, acl = l.Acl, aclist = l.Aclist,
            groups = l.GroupIds.Select(g => new { id = g }), shareOutOfTeamDisabled = false, downloadDisabled = l.DownloadDisabled,
            enableUpload = l.EnableUpload, expireMillsSinceEpoch = l.Expire, password = l.Password
        };

        PubLink FindLink(Sandbox s, string path) => st.Links.Values.FirstOrDefault(l => l.SandboxId == s.Id && string.Equals(l.Path, path, StringComparison.OrdinalIgnoreCase));

        void Publish(Req r)
        {
            var s = Sb(r);
            var path = r.PathField("pubPath", "path");
            Live(s, path);
            var l = FindLink(s, path) ?? new PubLink { Key = st.NewKey(), Path = path, SandboxId = s.Id };
            l.Acl = (int)r.Long(0, "acl", "aclId");
            l.Aclist = r.Field("aclist", "aceList")?.ToObject<List<string>>() ?? new List<string>();
            l.GroupIds = r.Field("groupIds", "groupIdList")?.ToObject<List<int>>() ?? new List<int>();
            l.DownloadDisabled = r.Bool("downloadDisabled");
            l.EnableUpload = r.Bool("enableUpload");
            l.Expire = r.Long(0, "expirationMillsSinceEpoch", "expiredTime", "expireMillsSinceEpoch");
            l.Password = r.Str("passwd", "password", "publishPassword");
            l.Version++;
            st.Links[l.Key] = l;
            r.Send(LinkInfo(l, r));
        }

        void GetPublished(Req r)
        {
            var s = Sb(r);
            var l = FindLink(s, Store.Normalize(r.Str("path")));
            if (l == null) throw new ApiError(404, "ObjectNotFound", "not published");
            r.Send(LinkInfo(l, r));
        }

        void GetPublishedByKey(Req r)
        {
            if (!st.Links.TryGetValue(r.Str("key", "pubKey", "publishedKey") ?? "", out var l)) throw new ApiError(404, "ObjectNotFound");
            var s = st.Sandboxes.FirstOrDefault(x => x.Id == l.SandboxId);
            var o = s != null && s.Objects.TryGetValue(l.Path, out var x0) ? x0 : null;
            r.Send(new { sandboxId = l.SandboxId, sandboxMagic = s?.Magic, path = l.Path, isDir = o?.IsDir, size = o?.Size, version = o?.Version, url = "http://" + r.Host + "/p/" + l.Key });
        }

        void PublishByEmail(Req r)
        {
            var s = Sb(r);
            var path = r.PathField("path");
            Live(s, path);
            var l = FindLink(s, path) ?? new PubLink { Key = st.NewKey(), Path = path, SandboxId = s.Id, Version = 1 };
            l.Acl = (int)r.Long(l.Acl, "acl", "aclId");
            l.Recipients.AddRange(r.Field("recipients")?.ToObject<List<string>>() ?? new List<string>());
            st.Links[l.Key] = l;
            r.Send("{}");
        }

        /// <summary>GET /p/&lt;key&gt;: the shared file itself (a handed-out download URL).</summary>
        void PubDownload(Req r)
        {
            lock (st.Lock)
            {
                if (!st.Links.TryGetValue(r.Path.Substring(3), out var l)) throw new ApiError(404, "ObjectNotFound");
                if (l.Expire > 0 && l.Expire < Store.NowMillis()) throw new ApiError(410, "URIExpired");
                if (l.DownloadDisabled) throw new ApiError(403, "OperationNotAllowed");
                if (!string.IsNullOrEmpty(l.Password) && r.Query["pwd"] != l.Password) throw new ApiError(401, "UnAuthorized", "password");
                var s = st.Sandboxes.First(x => x.Id == l.SandboxId);
                r.ContentType = "application/octet-stream";
                r.Reply = VersionContent(s, l.Path, 0);
            }
        }

        // ---- history, restore, identical versions ----

        void BrowseVersions(Req r)
        {
            var s = Sb(r);
            var path = Store.Normalize(r.Str("path"));
            if (!s.Objects.TryGetValue(path, out var o)) throw new ApiError(404, "ObjectNotFound", path);
            IEnumerable<ObjVersion> list = o.History;
            if ((r.Str("order") ?? "desc") == "desc") list = list.Reverse();
            r.Send(new { versions = list.Select(v => new { version = v.Version, op = v.Op, editorNick = v.EditorNick, editorAccount = v.Editor, mtime = v.Mtime * 1000, size = v.Size, altPath = v.AltPath }) });
        }

        void Restore(Req r)
        {
            var s = Sb(r);
            var to = r.PathField("path");
            var from = r.PathField("versionedPath") ?? to;
            var version = r.Long(0, "version");
            RequireCaps(s, to, 4);
            if (!s.Objects.TryGetValue(from, out var src)) throw new ApiError(404, "ObjectNotFound", from);
            var v = src.History.LastOrDefault(h => h.Version == version && !h.Deleted) ?? throw new ApiError(404, "ObjectNotFound", from + "@" + version);
            var n = st.Apply(s, to, false, "RESTORE", v.Size, v.Hash, v.Content, src.ExAttr, src.Compressible, SessionMachine(r), false, from);
            r.Send(new { version = n.Version });
        }

        void IdenticalVersion(Req r)
        {
            var s = Sb(r);
            var s2 = st.FindSandbox(r.Hex("secondSandboxid"), r.Hex("secondSandboxMagic")) ?? s;
            var first = Store.Normalize(r.Str("firstPath"));
            var fv = Convert.ToInt64(r.Str("firstVersion") ?? "0", 16);
            if (!s.Objects.TryGetValue(first, out var a)) throw new ApiError(404, "ObjectNotFound", first);
            var hash = a.History.LastOrDefault(h => h.Version == fv)?.Hash;
            var second = Store.Normalize(r.Str("secondPath"));
            var match = s2.Objects.TryGetValue(second, out var b) ? b.History.LastOrDefault(h => h.Hash != null && h.Hash == hash && !h.Deleted) : null;
            if (match == null) throw new ApiError(404, "ObjectNotFound", "no identical version");
            r.Send(new { version = match.Version });
        }

        // ---- locks ----

        void FileLock(Req r)
        {
            var s = Sb(r);
            var path = r.PathField("path");
            var o = Live(s, path);
            var machine = SessionMachine(r) ?? "";
            var toLock = r.Bool("toLock", "fileLocked");
            s.Locks.TryGetValue(path, out var cur);
            if (toLock)
            {
                if (cur != null && cur.Machine != machine) throw new ApiError(423, "FileBeingLocked", path + " is locked by " + cur.Owner);
                s.Locks[path] = new LockInfo { Owner = st.Account.UserName, Machine = machine, Stamp = st.NextLockStamp() };
                st.AddEvent(s, o, "LOCK");
                r.Send(new { opOrderStamp = s.Locks[path].Stamp });
                return;
            }
            if (cur != null && cur.Machine != machine && !r.Bool("forceUnlock")) throw new ApiError(423, "FileBeingLocked", path);
            s.Locks.Remove(path);
            if (cur != null) st.AddEvent(s, o, "UNLOCK");
            r.Send(new { opOrderStamp = st.NextLockStamp() });
        }

        // ---- server-side copy ----

        void Copy(Req r)
        {
            var dest = Sb(r);
            var src = st.FindSandbox(r.Long(0, "srcSandboxId"), r.Long(0, "srcSandboxMagic")) ?? throw new ApiError(404, "SandboxNotFound");
            var srcPath = Store.Normalize(r.Str("srcPath"));
            var version = r.Long(0, "srcVersion");
            var destPath = Store.Normalize(r.Str("destPath"));
            RequireCaps(dest, destPath, 4);
            var root = Live(src, srcPath);
            foreach (var c in src.Objects.Values.Where(c => !c.Deleted && (c == root || c.Path.StartsWith(root.Path + "/", StringComparison.OrdinalIgnoreCase))).OrderBy(c => c.Path.Length).ToList())
            {
                var v = c == root && version > 0 ? c.History.LastOrDefault(h => h.Version == version) ?? c.History.Last() : c.History.Last();
                st.Apply(dest, destPath + c.Path.Substring(root.Path.Length), c.IsDir, "COPY", v.Size, v.Hash, v.Content, c.ExAttr, c.Compressible, SessionMachine(r), false, c.Path);
            }
            var id = Guid.NewGuid().ToString("N");
            st.CopyTasks[id] = "done";
            r.Send(new { uuid = id });
        }

        void CopyProgress(Req r)
        {
            if (!st.CopyTasks.TryGetValue(r.Str("uuid") ?? "", out var state)) throw new ApiError(404, "ObjectNotFound");
            r.Send(new { uuid = r.Str("uuid"), status = state });
        }

        // ---- web edit (full URLs the server hands out) ----

        string WebEditUrl(Req r, string kind)
        {
            var s = Sb(r);
            var path = Store.Normalize(r.Str("path"));
            Live(s, path);
            return "http://" + r.Host + "/webedit/" + kind + "/" + s.Id.ToString("x") + "/" + s.Magic.ToString("x") + path;
        }

        /// <summary>/webedit/{info|edit|file|lock|unlock}/{sndId}/{sndMagic}/path: the URLs in the
        /// web-edit info (url, lockUrl, unlockUrl) and the file behind them.</summary>
        void WebEdit(Req r)
        {
            var parts = r.Path.Split(new[] { '/' }, 6);
            if (parts.Length < 6) throw new ApiError(404, "ObjectNotFound");
            lock (st.Lock)
            {
                var s = st.FindSandbox(Convert.ToInt64(parts[3], 16), Convert.ToInt64(parts[4], 16)) ?? throw new ApiError(404, "SandboxNotFound");
                var path = Store.Normalize(Uri.UnescapeDataString(parts[5]));
                var o = Live(s, path);
                var baseUrl = "http://" + r.Host + "/webedit/{0}/" + parts[3] + "/" + parts[4] + path;
                switch (parts[2])
                {
                    case "info":
                    case "edit":
                        r.Send(new { url = string.Format(baseUrl, "file"), lockUrl = string.Format(baseUrl, "lock"), unlockUrl = string.Format(baseUrl, "unlock"),
                            maxSize = 100L << 20, path, version = o.Version, sandboxId = s.Id, sandboxMagic = s.Magic, size = o.Size, isDir = o.IsDir });
                        return;
                    // The file URL: GET downloads the file, POST uploads its new content.
                    case "file" when r.Ctx.Request.HttpMethod == "GET":
                        r.ContentType = "application/octet-stream";
                        r.Reply = VersionContent(s, path, 0);
                        return;
                    case "file":
                        var name = st.NewBlob(r.Body);
                        r.Send(new { version = st.Apply(s, path, false, "EDIT", r.Body.Length, null, name, o.ExAttr, false, "web", false).Version });
                        return;
                    case "lock":
                    case "unlock":
                        if (parts[2] == "lock") s.Locks[path] = new LockInfo { Owner = st.Account.UserName, Machine = "web", Stamp = st.NextLockStamp() };
                        else s.Locks.Remove(path);
                        st.AddEvent(s, o, parts[2].ToUpperInvariant());
                        r.Send("{}");
                        return;
                }
                throw new ApiError(404, "ObjectNotFound");
            }
        }
    }
}
