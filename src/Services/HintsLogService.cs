/*
 * Keeps a local SQLite log of request outcomes and sends it on as usage events.
 * AddLogEntryWithObject inserts one row per finished request and then calls TrySendFSLog, which
 * sends at most once an hour after a successful send. TrySendFSLog also starts a 30-second retry
 * timer on first use and calls SendFSLog. SendFSLog reads up to 100 rows stamped no later than the
 * database's current time, turns them into events and deletes the logged rows once the server
 * answers "ok". Cleanup marks the service disposed, which stops the timer retries.
 */
using Sync.ATM3;
using FTM.Data.DF.SQLiteSimpleDB;
using Sync.ATM3.FTMSMKEventStat.Model;
using System;
using System.Collections.Generic;
using WebServiceProxies.FamilySearch;
using WebServiceProxies.FTMSMKEventStat;
using TaldaTor.Shared.Interfaces;
using System.Reflection;
using System.Data;
using System.Threading;

namespace FTM.Research.Services
{
    internal class HintsLogService
    {
        internal static void Initialize()
        {
        }

        internal static void CleanupAll()
        {
            // Does nothing when no service instance exists.
            sService?.Cleanup();
        }

        public static HintsLogService Service()
        {
            return null;
        }

        /// <summary>
        /// Looked up by id on every access rather than held.
        /// </summary>
        protected SimpleDB Database { get => SimpleDBFactory.DatabaseWithId(DB_ID); }

        static readonly string DB_ID = "FS_HINTS_LOG_DB";
        static readonly string TABLE_FS_LOG = "fs_log";
        static readonly string FS_LOG_ID = "id";
        static readonly string FS_LOG_TIME = "log_time";
        static readonly string FS_LOG_PERSON_ID = "person_id";
        /// <summary>
        /// The person id and duration column names also serve as keys of each event's ExtendedData.
        /// </summary>
        static readonly string FS_LOG_RESP_DUR = "resp_dur";
        static readonly string FS_LOG_RESP_STAT = "resp_stat";
        static readonly string FS_LOG_RESP_EXCEPTION = "exc";

        /// <summary>
        /// Guards timer creation, so concurrent callers cannot create two timers.
        /// </summary>
        static object sServiceMutex = new object();
        static HintsLogService sService = null;

        Timer _resendTimer;
        bool _disposed;
        /// <summary>
        /// The file-time epoch lies centuries in the past, so the first TrySendFSLog always passes
        /// the one-hour check.
        /// </summary>
        DateTime _prevSendTime = DateTime.FromFileTimeUtc(0);
        bool _processingResend;
        static readonly TimeSpan LOG_SEND_MIN_PERIOD = TimeSpan.FromSeconds(3600);
        static readonly TimeSpan RESEND_CHECK_PERIOD = TimeSpan.FromSeconds(30);

        HintsLogService()
        {
            // The id column is INTEGER PRIMARY KEY, which SQLite assigns by itself; this is why
            // the INSERT leaves it out.
            Database.CheckTableDescription(TABLE_FS_LOG, new[] { new SimpleDB.ColumnDesc(FS_LOG_ID, "INTEGER PRIMARY KEY"),
                new SimpleDB.ColumnDesc(FS_LOG_TIME, "INTEGER(4)"),
                new SimpleDB.ColumnDesc(FS_LOG_PERSON_ID, "INTEGER(4)"),
                new SimpleDB.ColumnDesc(FS_LOG_RESP_DUR, "INTEGER"),
                new SimpleDB.ColumnDesc(FS_LOG_RESP_STAT, "INTEGER"),
                new SimpleDB.ColumnDesc(FS_LOG_RESP_EXCEPTION, "INTEGER") }
            );
        }

        private void Cleanup()
        {
            // Set first, so a timer tick that is already queued returns early; errors from
            // disposing the timer are ignored.
            _disposed = true;
            try
            {
                _resendTimer?.Dispose();
            }
            catch (Exception)
            {
            }
            _resendTimer = null;
        }

        public void AddLogEntryWithObject(HintLogObject obj)
        {
            PersonID personID = obj.PrimaryPersonId;
            var allPersonIds = obj.AllPersonIds;
            int duration = obj.Duration;
            int statusHttp = (int)obj.StatusHttp;
            int statusException = (int)obj.StatusException;

            // The time is taken from SQLite as Unix seconds in UTC, the same clock that SendFSLog
            // later compares against.
            var q = "INSERT INTO " + TABLE_FS_LOG +
                            " (`" + FS_LOG_TIME + "`, `" + FS_LOG_PERSON_ID + "`, `" + FS_LOG_RESP_DUR + "`, `" + FS_LOG_RESP_STAT + "`, `" + FS_LOG_RESP_EXCEPTION + "`)"
                        + string.Format(" VALUES(CAST(strftime('%s', 'now') AS INTEGER), {0}, {1}, {2}, {3})", personID, duration, statusHttp, statusException);
            Database.Query(q);

            // Every new entry triggers a send attempt, and the hourly check usually turns it into
            // a no-op.
            TrySendFSLog();
        }

        public void TrySendFSLog()
        {
            // Example: after a successful send at 10:00, a call at 10:30 returns, and a call at
            // 11:00 goes on to send. _prevSendTime only moves on "ok", so after a failure every
            // call retries.
            lock (sServiceMutex)
            {
                if (DateTime.Now.Subtract(_prevSendTime) < LOG_SEND_MIN_PERIOD)
                    return;

                SetupTimerIfNeeded();

                SendFSLog();
            }
        }

        private void SetupTimerIfNeeded()
        {
            // Double-checked so the lock is taken only until the timer exists.
            if (_resendTimer == null)
            {
                lock (sServiceMutex)
                {
                    if (_resendTimer == null)
                    {
                        int ms = (int)RESEND_CHECK_PERIOD.TotalMilliseconds;
                        // First tick after 30 seconds, then every 30 seconds; each tick goes
                        // through the same hourly check.
                        _resendTimer = new Timer(onResendTimer, null, ms, ms);
                    }
                }
            }
        }

        private void onResendTimer(object state)
        {
            // Skips a tick while an earlier one is still running, or once Cleanup has run.
            if (_processingResend || _disposed)
                return;
            _processingResend = true;

            try
            {
                // Exceptions are swallowed because an unhandled exception on a timer thread would
                // end the process.
                TrySendFSLog();
            }
            catch (Exception)
            {
            }

            _processingResend = false;
        }

        private void SendFSLog()
        {
            const int MAX_EVENTS_TO_SEND = 100;

	        // The cut-off comes from SQLite, not the local clock, so it matches the log_time
	        // values stored by the INSERT.
	        var q = "SELECT CAST(strftime('%s', 'now') AS INTEGER)";
            long currentTime = 0;
            using (var r = Database.QueryResponse(q))
            {
                foreach (IDataRecord row in r)
                {
                    // Only the first row is read; SQLite integers come back as 64-bit values,
                    // hence the cast to long.
                    currentTime = (long)row[0];
                    break;
                }
            }

            List<EventStatDataRequestEvents> events = new List<EventStatDataRequestEvents>();
            long maxId = long.MinValue;
            // At most 100 rows go out per send.
            q = string.Format("SELECT * FROM {0} WHERE `{1}` <= {2} ORDER BY `{4}` LIMIT {3}", TABLE_FS_LOG, FS_LOG_TIME, currentTime, MAX_EVENTS_TO_SEND, FS_LOG_ID);
            using (var r = Database.QueryResponse(q))
            {
                foreach (IDataRecord row in r)
                {
                    maxId = Math.Max(maxId, (long)row[FS_LOG_ID]);
                    var entry = CreateEvent(row);
	                if (entry != null)
	                {
                        events.Add(entry);
	                }
                }
            }
            // With nothing to send, no request is made and _prevSendTime is left unchanged, so the
            // next call checks again.
            if (events.Count == 0)
                return;

            Version vGeneral = Assembly.GetExecutingAssembly().GetName().Version;

            string session = string.Empty;
            // Sends the executing assembly's version, an empty session and the platform "win".
            var p = new JALTALOREventStatProvider(vGeneral.ToString(), session, "win");
            p.SetEvents(events);
            var result = p.SendRequest();
            // Only a message of exactly "ok" counts as success; a null result or any other message
            // leaves the rows for a later attempt.
            if (result?.Message.Equals("ok") ?? false)
            {
                _prevSendTime = DateTime.Now;
                q = string.Format("DELETE FROM {0} WHERE `{1}` <= {2} AND `{3}` <= {4}", TABLE_FS_LOG, FS_LOG_TIME, currentTime, FS_LOG_ID, maxId);
                Database.Query(q);
            }
        }

        private EventStatDataRequestEvents CreateEvent(IDataRecord row)
        {
            if (row == null)
                return null;

            EventStatDataRequestEvents ev = new EventStatDataRequestEvents();
            // Columns are read as long because SQLite returns its integers as 64-bit values.
            long timeSec = (long)row[FS_LOG_TIME];
            ev.Timestamp = DateTimeOffset.FromUnixTimeSeconds(timeSec).UtcDateTime;

            long respStat = (long)row[FS_LOG_RESP_STAT];
            var respException = (System.Net.WebExceptionStatus)(int)(long)row[FS_LOG_RESP_EXCEPTION];
            // Example: a completed request with status 200 has exception 0, so it becomes Success
            // with Subtype "Success(200)"; a timed-out request becomes ServerCommunicationError
            // with "Timeout(0)", since the HTTP status was reset to 0.
            ev.Status = (int)respException == 0 ? EventStatDataRequestEvents.StatusEnum.Success : EventStatDataRequestEvents.StatusEnum.ServerCommunicationError;
            ev.Type = EventStatDataRequestEvents.TypeEnum.ExternalServer;
            ev.Subtype = string.Format("{0}({1})", respException, respStat);
            ev.ExtendedData = new Dictionary<string, object>
            {
                { FS_LOG_PERSON_ID, row[FS_LOG_PERSON_ID] },
                { FS_LOG_RESP_DUR, row[FS_LOG_RESP_DUR] },
            };
            return ev;
        }
    }
}
