/*
 * Wraps the HTTP calls a downstream sync client makes to the server: reporting mass deletions and
 * activity events, paging through the event feed, pinging, and fetching file metadata and
 * directory listings. Each call builds a request with RenleniaRequest, sends it through
 * RenleniaNetManager and checks the expected status code. Read calls then decode a body that may
 * be gzip-compressed, as judged by IsGzipEncoded, and that holds one JSON object per line.
 * FetchDownstreamEvents is the most involved path: it pages until the Next header is absent, links
 * adjacent beans into move pairs with FindMovePair, saves every command through EventDAO, and then
 * gives the response only the subset that FilterLatestCommands keeps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;

using log4net;
using SolsaTec;
using SolsaTec.Commands;
using SolsaTec.Connection;
using SolsaTec.Common;
using SolsaTec.DAO;
using SolsaTec.Exe.Downstream;

using Renlenia.Common;
using Renlenia.Common.Models.ClickHouse;
using SolsaTec.Connection.Shims;
using SyvoNor.Utils;

namespace Downstream
{
    internal partial class ApiEndpoints
    {
        /// <summary>
        /// Sends the mass-deletion report for one sandbox and accepts only 204 No Content, checked
        /// by ConfirmStatusCode; the using block disposes the response whatever the outcome.
        /// </summary>
        public static void ReportMassDeletion(NSSandbox sandbox, DeletionDeviceInfo backupInfo)
        {
            // Serializing backupInfo to JSON can be costly, so it happens only when debug logging
            // is on.
            if (logger.IsDebugEnabled)
            {
                logger.Debug("ReportMassDeletionToServer for Sandbox: " + sandbox.Name + " with info: " + JsonUtils.SerializeObject(backupInfo));
            }
            var request =
                RenleniaRequest.MakeReportMassDeletionRequest(sandbox, backupInfo,
                    GetRenleniaEnvironment());
            using (HttpWebResponseShim response = RenleniaNetManager.SendHttpRequest(request))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.NoContent,
                    response.StatusCode, request);
            }
        }

        /// <summary>
        /// Posts a batch of activity events; unlike the deletion report, the expected status here
        /// is 200 OK.
        /// </summary>
        public static void LogAppActivityEvents(ClickHouseEvents appActivityEvents)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("LogAppActivityEventsToServer with info: " + JsonUtils.SerializeObject(appActivityEvents));
            }

            var request =
                RenleniaRequest.MakeLogAppActivityEventsRequest(appActivityEvents,
                    GetRenleniaEnvironment());
            using (HttpWebResponseShim response = RenleniaNetManager.SendHttpRequest(request))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK,
                    response.StatusCode, request);
            }
        }

        /// <summary>
        /// 合并服务端event队列，过滤冗余重复的commands事件，
        /// 主要是根据RenleniaPath，排除掉重复，保留eventID最大者
        /// </summary>
        private static List<DownstreamObjectCommand> FilterLatestCommands(
            List<ServerAppCommand> events)
        {
            // Capacity is set to the input count because the output can never hold more entries
            // than the input.
            List<DownstreamObjectCommand> ret = new List<DownstreamObjectCommand>(events.Count);
            // Maps each normalized path string to the highest EventID seen for it.
            var toSaveCommands = new Dictionary<string, long>();
            // Walks backwards so the first event met for a path is its last in the list, which is
            // the one with the largest ID when the list is ascending.
            for (int i = events.Count - 1; i >= 0; i--)
            {
                ServerAppCommand nextEvent = events[i];
                // Rejects zero or negative IDs before they can be recorded as a maximum.
                Preconditions.CheckArgument(!(nextEvent.EventID <= 0), "Invalid eventid: {0}", nextEvent);
                string filePath = nextEvent.RenleniaPath.ToRenleniaPath();
                if (!toSaveCommands.ContainsKey(filePath))
                {
                    toSaveCommands.Add(filePath, nextEvent.EventID);
                }
                else
                {
                    // Any earlier event on the same path must have an ID no larger than the one
                    // already recorded; otherwise the list is not in ascending order and the state
                    // check fails.
                    Preconditions.CheckState(nextEvent.EventID <= toSaveCommands[filePath],
                        "Event: {0} not sorted by ID: {1}", nextEvent.EventID, nextEvent);
                }
            }
            // A second, forward pass keeps the original order. Example: A#5, B#6, A#7 records A→7
            // and B→6, so the output is B#6 then A#7. If two events on one path share the top ID,
            // both are kept.
            foreach (ServerAppCommand serverCommand in events)
            {
                var path = serverCommand.RenleniaPath.ToRenleniaPath();
                if (serverCommand.EventID == toSaveCommands[path])
                    ret.Add((DownstreamObjectCommand) serverCommand);
            }
            return ret;
        }

        /// <summary>
        /// Returns createdBean only when it directly follows deletedBean, with ID exactly one
        /// higher and the same opType. The op must be Rename or Delete (a move to the trash). The first bean must
        /// not be deleted and the second must be. Both must have the same object type, and that
        /// type must be File. Otherwise it returns null.
        /// </summary>
        private static ServerAppCommand.EntityBean FindMovePair(
            ServerAppCommand.EntityBean deletedBean, ServerAppCommand.EntityBean createdBean)
        {
            // Converts the bean's opType string into the enum; every other op type falls out of
            // the switch and returns null.
            var opType = FileVersionObjectInfo.GetOpType(deletedBean.opType);
            switch (opType)
            {
                case SolsaTec.Common.OperationType.Rename:
                case SolsaTec.Common.OperationType.Delete:
                    // The two beans must have consecutive IDs and an identical opType string,
                    // which ties them to the same server operation.
                    if (deletedBean.id + 1 == createdBean.id &&
                        deletedBean.opType.Equals(createdBean.opType))
                    {
                        if (!deletedBean.deleted && createdBean.deleted &&
                            DownstreamObjectCommand.GetObjectTypeFromStr(deletedBean.objectType) ==
                            ObjectType.FILE)
                        {
                            // The object-type strings are compared directly, so the second bean
                            // must carry exactly the same type text as the first.
                            if (createdBean.objectType == deletedBean.objectType)
                            {
                                if (logger.IsDebugEnabled)
                                {
                                    logger.Debug(
                                            $"Found pair file to merge:\ndeletedBean: {deletedBean}\ncreatedBean: {createdBean}");
                                }

                                return createdBean;
                            }
                        }
                    }

                    break;
            }

            return null;
        }

        
        /// <summary>
        /// Downloads all events from firstID onward, page by page. It returns a response carrying
        /// the next ID to request and the filtered commands, and stores the unfiltered commands as
        /// a side effect.
        /// </summary>
        public static DownstreamEventsResponse FetchDownstreamEvents(NSSandbox sandbox, long firstID)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("获取从EventID: " + firstID + "开始的数据更新，Sandbox" + sandbox);
            }

            // fromID moves forward after each page so the next request continues where the last
            // one stopped.
            long fromID = firstID;
            long nextFrom;
            // The environment string is computed once and reused for every page request.
            string deviceIdentity = GetRenleniaEnvironment();
            List<ServerAppCommand.EntityBean> serverCmdBeanList = new List<ServerAppCommand.EntityBean>();
            bool readMore;
            do
            {
                var request = RenleniaRequest.MakeGetEventsRequest(sandbox, fromID, deviceIdentity);

                using (HttpWebResponseShim response = RenleniaNetManager.SendHttpRequest(request))
                {
                    RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode, request);
                    RenleniaNetManager.CheckContentTypeIsText(response);
                    // The next-event-ID header drives the following request and is also the value
                    // returned to the caller. long.Parse throws if the header is missing or not
                    // numeric.
                    nextFrom = fromID = long.Parse(response.Headers.Get(Config.HEADER_FIELD_NEXT_EVENT_ID));
                    // Only the header's presence matters, not its value: if it is present, another
                    // page is requested.
                    string nextHeader = response.Headers.Get(Config.HEADER_FIELD_NEXT);

                    readMore = nextHeader != null;
                    // The timeout-safe wrapper always sits under the optional gzip layer, so reads
                    // through either branch go through it.
                    Stream stream = IsGzipEncoded(response)
                        ? new GZipStream(new RenleniaNetManager.ReadWriteTimeoutSafeStream(response.GetResponseStream()), CompressionMode.Decompress)
                        : (Stream)new RenleniaNetManager.ReadWriteTimeoutSafeStream(response.GetResponseStream());
                    using (StreamReader reader = new StreamReader(stream))
                    {
                            
                        string jsonStr;
                        // The body is line-delimited JSON; blank lines are skipped and each other
                        // line becomes one bean, in server order.
                        while ((jsonStr = reader.ReadLine()) != null)
                        {
                            if (!string.IsNullOrEmpty(jsonStr))
                            {
                                if (logger.IsDebugEnabled)
                                {
                                    logger.Debug("收到事件更新包: " + jsonStr);
                                }

                                var serverCmdBean = JsonUtils.DeserializeObject<ServerAppCommand.EntityBean>(jsonStr);
                                serverCmdBeanList.Add(serverCmdBean);
                            }
                        }
                    }
                }
            } while (readMore);
            List<ServerAppCommand> serverCommands = new List<ServerAppCommand>();

            // Each bean is checked against its immediate successor; the last bean has none, so it
            // can only be the second half of a pair.
            for (int i = 0; i < serverCmdBeanList.Count; i++)
            {
                var serverCmdBean = serverCmdBeanList[i];
                // Example: bean 10 (Rename, not deleted, File) followed by bean 11 (Rename,
                // deleted, File) returns bean 11, so bean 10 is tied to bean 11.
                ServerAppCommand.EntityBean detectedRename =
                    (i + 1 < serverCmdBeanList.Count) ? FindMovePair(serverCmdBean, serverCmdBeanList[i + 1]) : null;
                if (detectedRename != null)
                {
                    // The first bean records the second bean's path as the move source. Both beans
                    // are marked as paired, and the second still becomes its own command on the
                    // next iteration.
                    serverCmdBean.moveSrcRenleniaPath = detectedRename.path;
                    serverCmdBean.isInPair = true;
                    detectedRename.isInPair = true;
                }

                var serverCommand = new ServerAppCommand(sandbox, serverCmdBean);
                serverCommands.Add(serverCommand);

                if (logger.IsDebugEnabled)
                {
                    logger.Debug("创建ServerCommand: " + serverCommand);
                }
            }

            // nextFrom comes from the last page's header, so the caller gets a resume point even
            // when no events arrived.
            var downstreamEventsResponse = new DownstreamEventsResponse(nextFrom, sandbox);
            if (serverCommands.Any())
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug($"Found {serverCommands.Count} events to save.");
                }

                // Every command is persisted before filtering, while the response receives only
                // the latest command for each path.
                EventDAO.AddEvents(serverCommands);
                downstreamEventsResponse.AddCommands(FilterLatestCommands(serverCommands));
                // The event is published only when an aggregator exists; the null-conditional
                // skips publishing otherwise.
                SolsaTec.GUI.RenleniaInteractor.EventAggregator
                    ?.GetEvent<Renlenia.Common.PubSubEvents.UpdateRecentTabEvent>().Publish();
            }

            return downstreamEventsResponse;
        }

        /// <summary>
        /// Pings the app server taken from the shared ProxyEndpoints instance.
        /// </summary>
        public static void PingServer()
        {
            PingServer(ProxyEndpoints.Instance.AppServer);
        }

        public static void PingServer(EpServerInfo serverInfo)
        {
            var request = RenleniaRequest.MakeHttpPingRequest(serverInfo);
            using (HttpWebResponseShim response = RenleniaNetManager.SendHttpRequest(request))
            {
                // Any status other than 204 is reported as a ConnectionException, which carries
                // the request and the actual status.
                if (response.StatusCode != HttpStatusCode.NoContent)
                {
                    throw new ConnectionException("Ping请求未能收到预期响应：" +
                                                  request + " Actual Status: " + response.StatusCode);
                }
            }
        }

        /// <summary>
        /// Returns false for a null or empty Content-Encoding and true when it equals the gzip
        /// constant. Any other value throws, so callers never try to read a body in an unsupported
        /// encoding.
        /// </summary>
        public static bool IsGzipEncoded(HttpWebResponseShim response)
        {
            if (response.ContentEncoding != null && response.ContentEncoding.Length > 0)
            {
                // string.Equals here is an ordinal, case-sensitive comparison, so the header must
                // match the constant's exact spelling.
                if (!response.ContentEncoding.Equals(Config.HTTP_CONTENT_ENCODING_GZIP))
                {
                    throw new ApplicationException("Unknown Content-Encoding: " + response.ContentEncoding +
                                                   ". Expected: null|gzip");
                }
                else
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug("Content-Encoding is GZIP.");
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fetches the metadata of a single path. An empty body yields null rather than an
        /// exception, so callers must handle a missing result.
        /// </summary>
        public static DownstreamObjectEntityBean GetMetaData(NSSandbox sandbox, RenleniaPath path)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(string.Format("GetMetaDataByFilePath: {0}, with sandbox: {1}", path, sandbox));
            }
            var request = RenleniaRequest.MakeGetMetaDataRequest(sandbox, path,
                GetRenleniaEnvironment());
            DownstreamObjectEntityBean objectInfo = null;
            using (HttpWebResponseShim response = RenleniaNetManager.SendHttpRequest(request))
            {
                RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode, request);
                Stream stream = IsGzipEncoded(response)
                    ? new GZipStream(new RenleniaNetManager.ReadWriteTimeoutSafeStream(response.GetResponseStream()), CompressionMode.Decompress)
                    : (Stream)new RenleniaNetManager.ReadWriteTimeoutSafeStream(response.GetResponseStream());
                using (StreamReader reader = new StreamReader(stream))
                {
                    // Unlike the list endpoints, this body is a single JSON document and is read
                    // whole.
                    string jsonStr = reader.ReadToEnd();
                    if (!string.IsNullOrEmpty(jsonStr))
                    {
                        objectInfo =
                            JsonUtils.DeserializeObject<DownstreamObjectEntityBean>(jsonStr);
                    }
                }
            }

            return objectInfo;
        }

        /// <summary>
        /// 获取某些文件的Info
        /// </summary>
        public static List<DownstreamObjectCommand> GetBatchMetaData(NSSandbox sandbox,
            List<RenleniaPath> paths)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug($"BatchGetMetaDataByFilePaths: {paths} with sandbox: {sandbox}");
            }

            // Paths are sent in slices of at most 200 per request.
            int batchSize = 200;
            List<DownstreamObjectCommand> ret = new List<DownstreamObjectCommand>();
            var deviceIdentity = GetRenleniaEnvironment();
            for (int i = 0; i < paths.Count; i += batchSize)
            {
                // Example: with 450 paths the slices start at 0, 200 and 400 and hold 200, 200 and
                // 50 paths. An empty list sends no request and returns an empty list.
                var rangeFiles = paths.GetRange(i, Math.Min(paths.Count - i, batchSize));
                var request = RenleniaRequest.MakeBatchGetMetaDataRequest(sandbox, rangeFiles,
                    deviceIdentity);

                using (HttpWebResponseShim response = RenleniaNetManager.SendHttpRequest(request))
                {
                    RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode, request);
                    Stream stream = IsGzipEncoded(response)
                        ? new GZipStream(new RenleniaNetManager.ReadWriteTimeoutSafeStream(response.GetResponseStream()), CompressionMode.Decompress)
                        : (Stream)new RenleniaNetManager.ReadWriteTimeoutSafeStream(response.GetResponseStream());
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        string jsonStr;
                        while ((jsonStr = reader.ReadLine()) != null)
                        {
                            if (!string.IsNullOrEmpty(jsonStr))
                            {
                                var entity =
                                    JsonUtils.DeserializeObject<DownstreamObjectEntityBean>(jsonStr);
                                // Each returned line is wrapped straight into a command bound to
                                // the given sandbox. Results from all slices are appended in the
                                // order received.
                                DownstreamObjectCommand cmd = new DownstreamObjectCommand(sandbox, entity);
                                ret.Add(cmd);
                                if (logger.IsDebugEnabled)
                                {
                                    logger.Debug("BatchGetMetaDataByFilePaths收到文件版本信息包: " + cmd);
                                }
                            }
                        }
                    }
                }
            }

            if (logger.IsDebugEnabled)
            {
                logger.Debug("BatchGetMetaDataByFilePaths 累积返回: " + ret.Count + " 条数据，共请求 " +
                          paths.Count + " 个文件数据通行证");
            }

            return ret;
        }

        /// <summary>
        /// Lists one directory at the given revision token and wraps each returned bean in a
        /// command bound to the directory's sandbox.
        /// </summary>
        public static List<DownstreamObjectCommand> ListDirectory(RenleniaPath dir, string revisionToken)
        {
            return Enumerable
                .Select(
                    FetchDirectoryEntities(dir.Sandbox.Identifier, dir.ToRenleniaPath(), revisionToken),
                    bean => new DownstreamObjectCommand(dir.Sandbox, bean))
                .ToList();
        }
        
        /// <summary>
        /// Pages through a directory listing by cursor: each request asks for entries after the
        /// path of the last entity already received.
        /// </summary>
        private static List<DownstreamObjectEntityBean> FetchDirectoryEntities(SandboxIdentifier identifier,
            string jailedPath, string revisionToken)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("RecursiveGetObjectList: " + jailedPath);
            }

            string deviceIdentity = GetRenleniaEnvironment();
            List<DownstreamObjectEntityBean> ret = new List<DownstreamObjectEntityBean>();
            // A null cursor asks for the first page.
            string startAfter = null;
            bool readMore;
            do
            {
                var request = RenleniaRequest.MakeListDirRequest(identifier,
                    jailedPath, startAfter, revisionToken, deviceIdentity);
                using (HttpWebResponseShim response = RenleniaNetManager.SendHttpRequest(request))
                {
                    RenleniaNetManager.ConfirmStatusCode(HttpStatusCode.OK, response.StatusCode, request);
                    RenleniaNetManager.CheckContentTypeIsText(response);

                    // As with events, the Next header's presence alone decides whether another
                    // page is fetched.
                    readMore = response.Headers.Get(Config.HEADER_FIELD_NEXT) != null;

                    // The encoding is checked before the body is opened, so an unknown encoding
                    // throws before anything is read.
                    bool gzipOn = IsGzipEncoded(response);
                    // Here the timeout-safe stream has its own using block and is disposed even
                    // when it is wrapped in gzip.
                    using (RenleniaNetManager.ReadWriteTimeoutSafeStream s =
                        new RenleniaNetManager.ReadWriteTimeoutSafeStream(response.GetResponseStream()))
                    {
                        Stream stream = gzipOn ? new GZipStream(s, CompressionMode.Decompress) : (Stream)s;
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            string jsonStr;
                            while ((jsonStr = reader.ReadLine()) != null)
                            {
                                if (string.IsNullOrEmpty(jsonStr))
                                {
                                    continue;
                                }

                                DownstreamObjectEntityBean entityBean =
                                    JsonUtils.DeserializeObject<DownstreamObjectEntityBean>(jsonStr);
                                ret.Add(entityBean);
                                // The cursor is overwritten on every line, so after a page it
                                // holds the last entity's path, decoded from UTF-8 bytes into a
                                // string.
                                startAfter = StringUtils.UTF8BytesToString(entityBean.path);
                                if (logger.IsDebugEnabled)
                                {
                                    logger.Debug("RecursiveGetObjectList收到文件版本信息包: " + entityBean);
                                }
                            }
                        }
                    }
                }
            } while (readMore);
	        // Logs only the total count, after all pages have been read.
	        if (logger.IsDebugEnabled)
            {
                logger.Debug($"获得 {ret.Count} 个文件版本信息");
            }

            return ret;
        }
    }
}
