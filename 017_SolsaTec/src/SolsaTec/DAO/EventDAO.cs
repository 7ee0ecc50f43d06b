using System.Collections.Generic;
using System.Data.SQLite;
using Newtonsoft.Json;
using SolsaTec.Commands;
using SolsaTec.Common;
using static Renlenia.Common.DAO.SQLOperator;

namespace SolsaTec.DAO
{
    /// <summary>
    /// History of the server events of all sync folders, kept in EventDb. Each row holds the event's
    /// entity bean as JSON; rows are read newest first, at or below a row id taken once by the reader
    /// (GetLastId), so events added while a reader pages through do not shift its pages.
    /// </summary>
    public static class EventDAO
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(EventDAO));

        private const string TABLE_NAME = "events";
        private const string COLUMN_ID = "id";
        private const string COLUMN_EVENT_ID = "event_id";
        private const string COLUMN_SANDBOX_ID = "sandbox_id";
        private const string COLUMN_PATH = "path";
        private const string COLUMN_TIMESTAMP = "timestamp";
        private const string COLUMN_DATA = "data";

        /// <summary>
        /// Property table of EventDb (created by EventDb.CreateTable) that holds the schema version.
        /// </summary>
        private const string PROPERTY_TABLE_NAME = "instance";
        private const string SCHEMA_VERSION_KEY = Property.PROPERTY_KEY_EVENTDAO_SCHAME_VERSION;
        private const int CURRENT_SCHEMA_VERSION = 1;

        private const string SELECT_COLUMNS = COLUMN_ID + "," + COLUMN_EVENT_ID + "," + COLUMN_SANDBOX_ID + "," + COLUMN_DATA;

        /// <summary>
        /// One stored event: the server's event id, the sync folder it belongs to and the command's
        /// entity bean.
        /// </summary>
        public class Event
        {
            public long Id;
            public long EventId;
            public long SandboxId;
            public ServerAppCommand.EntityBean Command;
        }

        public static void CreateSchema()
        {
            EventDb.Instance.ExecuteSQLNonQuery<object>(cmd =>
            {
                cmd.CommandText = "CREATE TABLE IF NOT EXISTS " + TABLE_NAME + " (" +
                                  COLUMN_ID + " INTEGER PRIMARY KEY AUTOINCREMENT," +
                                  COLUMN_EVENT_ID + " INTEGER NOT NULL," +
                                  COLUMN_SANDBOX_ID + " INTEGER NOT NULL," +
                                  COLUMN_PATH + " TEXT NOT NULL," +
                                  COLUMN_TIMESTAMP + " INTEGER NOT NULL," +
                                  COLUMN_DATA + " TEXT NOT NULL);";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "CREATE INDEX IF NOT EXISTS idx_events_sandbox ON " + TABLE_NAME +
                                  " (" + COLUMN_SANDBOX_ID + "," + COLUMN_PATH + ");";
                cmd.ExecuteNonQuery();
                return null;
            }, false);
        }

        public static void SetSchemaVersion()
        {
            PropertyDAO.Save(EventDb.Instance, PROPERTY_TABLE_NAME, SCHEMA_VERSION_KEY, CURRENT_SCHEMA_VERSION);
        }

        public static bool ShouldUpgradeSchema()
        {
            return PropertyDAO.GetInt(EventDb.Instance, PROPERTY_TABLE_NAME, SCHEMA_VERSION_KEY, 0) < CURRENT_SCHEMA_VERSION;
        }

        /// <summary>
        /// Version 1 is the first schema: upgrading from an older file creates the table and records
        /// the version.
        /// </summary>
        public static void UpgradeSchema()
        {
            CreateSchema();
            SetSchemaVersion();
        }

        public static void AddEvents(List<ServerAppCommand> commands)
        {
            EventDb.Instance.ExecuteSQLNonQuery<object>(cmd =>
            {
                cmd.CommandText = "INSERT INTO " + TABLE_NAME + " (" + COLUMN_EVENT_ID + "," + COLUMN_SANDBOX_ID + "," +
                                  COLUMN_PATH + "," + COLUMN_TIMESTAMP + "," + COLUMN_DATA +
                                  ") VALUES (@event_id,@sandbox_id,@path,@timestamp,@data)";
                foreach (ServerAppCommand command in commands)
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@event_id", command.EventID);
                    cmd.Parameters.AddWithValue("@sandbox_id", command.RenleniaPath.Sandbox.ID);
                    cmd.Parameters.AddWithValue("@path", command.RenleniaPath.ToRenleniaPath());
                    cmd.Parameters.AddWithValue("@timestamp", command.Timestamp);
                    cmd.Parameters.AddWithValue("@data", JsonConvert.SerializeObject(command.ToEntityBean()));
                    cmd.ExecuteNonQuery();
                }
                return null;
            }, false);
            if (LOG.IsDebugEnabled) LOG.Debug("Saved " + commands.Count + " events");
        }

        public static long GetLastId()
        {
            return EventDb.Instance.ExecuteSQLReader(cmd =>
            {
                cmd.CommandText = "SELECT IFNULL(MAX(" + COLUMN_ID + "),0) FROM " + TABLE_NAME;
                return (long)cmd.ExecuteScalar();
            }, true);
        }

        /// <summary>
        /// Without a read mark anywhere in the client, every stored event counts as unread.
        /// </summary>
        public static long GetUnreadCount()
        {
            return EventDb.Instance.ExecuteSQLReader(cmd =>
            {
                cmd.CommandText = "SELECT COUNT(*) FROM " + TABLE_NAME;
                return (long)cmd.ExecuteScalar();
            }, true);
        }

        public static List<Event> GetEvents(long startId, long offset, int limit)
        {
            return Query(startId, offset, limit, "", null);
        }

        public static List<Event> GetEventsBySandboxId(long startId, long offset, int limit, NSSandbox sandbox)
        {
            return Query(startId, offset, limit, " AND " + COLUMN_SANDBOX_ID + "=@sandbox_id",
                cmd => cmd.Parameters.AddWithValue("@sandbox_id", sandbox.ID));
        }

        public static List<Event> GetEventsByNsPath(long startId, long offset, int limit, RenleniaPath path)
        {
            return Query(startId, offset, limit, " AND " + COLUMN_SANDBOX_ID + "=@sandbox_id AND " + COLUMN_PATH + "=@path",
                cmd =>
                {
                    cmd.Parameters.AddWithValue("@sandbox_id", path.Sandbox.ID);
                    cmd.Parameters.AddWithValue("@path", path.ToRenleniaPath());
                });
        }

        /// <summary>
        /// Events at or after the given time, in seconds like ServerAppCommand.Timestamp.
        /// </summary>
        public static List<Event> GetEventsByTime(long startId, long offset, int limit, long timestamp)
        {
            return Query(startId, offset, limit, " AND " + COLUMN_TIMESTAMP + ">=@timestamp",
                cmd => cmd.Parameters.AddWithValue("@timestamp", timestamp));
        }

        public static List<Event> GetEventsByKeyword(long startId, long offset, int limit, string keyword)
        {
            string pattern = WILDCARD_ZERO_OR_MORE + keyword.Replace(ESCAPE_VALUE, ESCAPE_REPLACE_ESCAPE_VALUE)
                                 .Replace(WILDCARD_ZERO_OR_MORE, ESCAPE_REPLACE_WILDCARD_ZERO_OR_MORE)
                                 .Replace(WILDCARD_ONE, ESCAPE_REPLACE_WILDCARD_ONE) + WILDCARD_ZERO_OR_MORE;
            return Query(startId, offset, limit, " AND " + COLUMN_PATH + " LIKE @keyword ESCAPE " + PARAM_ESCAPE,
                cmd =>
                {
                    cmd.Parameters.AddWithValue("@keyword", pattern);
                    cmd.Parameters.AddWithValue(PARAM_ESCAPE, ESCAPE_VALUE);
                });
        }

        public static void ClearEventsOfSandbox(long sandboxId)
        {
            EventDb.Instance.ExecuteSQLNonQuery<object>(cmd =>
            {
                cmd.CommandText = "DELETE FROM " + TABLE_NAME + " WHERE " + COLUMN_SANDBOX_ID + "=@sandbox_id";
                cmd.Parameters.AddWithValue("@sandbox_id", sandboxId);
                cmd.ExecuteNonQuery();
                return null;
            }, true);
        }

        /// <summary>
        /// Keeps the newest maxCount events and deletes the older ones.
        /// </summary>
        public static void CleanEvents(int maxCount)
        {
            EventDb.Instance.ExecuteSQLNonQuery<object>(cmd =>
            {
                cmd.CommandText = "DELETE FROM " + TABLE_NAME + " WHERE " + COLUMN_ID + " NOT IN (SELECT " + COLUMN_ID +
                                  " FROM " + TABLE_NAME + " ORDER BY " + COLUMN_ID + " DESC LIMIT @max_count)";
                cmd.Parameters.AddWithValue("@max_count", maxCount);
                cmd.ExecuteNonQuery();
                return null;
            }, true);
        }

        private static List<Event> Query(long startId, long offset, int limit, string condition,
            System.Action<SQLiteCommand> addParameters)
        {
            return EventDb.Instance.ExecuteSQLReader(cmd =>
            {
                cmd.CommandText = "SELECT " + SELECT_COLUMNS + " FROM " + TABLE_NAME + " WHERE " + COLUMN_ID + "<=@start_id" +
                                  condition + " ORDER BY " + COLUMN_ID + " DESC LIMIT @limit OFFSET @offset";
                cmd.Parameters.AddWithValue("@start_id", startId);
                cmd.Parameters.AddWithValue("@limit", limit);
                cmd.Parameters.AddWithValue("@offset", offset);
                addParameters?.Invoke(cmd);
                var events = new List<Event>();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        events.Add(new Event
                        {
                            Id = reader.GetInt64(0),
                            EventId = reader.GetInt64(1),
                            SandboxId = reader.GetInt64(2),
                            Command = JsonConvert.DeserializeObject<ServerAppCommand.EntityBean>(reader.GetString(3))
                        });
                    }
                }
                return events;
            }, true);
        }
    }
}
