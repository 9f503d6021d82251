// Stand-in for the host's usage-statistics service (WebServiceProxies.FTMSMKEventStat, Sync.ATM3.FTMSMKEventStat.Model): events are delivered to a local log file instead of the statistics server.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Sync.ATM3.FTMSMKEventStat.Model;

namespace Sync.ATM3.FTMSMKEventStat.Model
{
    public class EventStatDataRequestEvents
    {
        public enum StatusEnum { Success, ServerCommunicationError }
        public enum TypeEnum { ExternalServer }
        public DateTime Timestamp { get; set; }
        public StatusEnum Status { get; set; }
        public TypeEnum Type { get; set; }
        public string Subtype { get; set; }
        public Dictionary<string, object> ExtendedData { get; set; }
    }

    public class EventStatResponse { public string Message { get; set; } }
}

namespace WebServiceProxies.FTMSMKEventStat
{
    /// <summary>Sends a batch of events; here they are appended as JSON lines to eventstat.log in the temp folder.</summary>
    public class JALTALOREventStatProvider
    {
        private readonly string _version, _session, _platform;
        private List<EventStatDataRequestEvents> _events = new List<EventStatDataRequestEvents>();

        public JALTALOREventStatProvider(string version, string session, string platform)
        {
            _version = version; _session = session; _platform = platform;
        }

        public void SetEvents(List<EventStatDataRequestEvents> events) => _events = events ?? new List<EventStatDataRequestEvents>();

        public EventStatResponse SendRequest()
        {
            try
            {
                var line = JsonConvert.SerializeObject(new { version = _version, session = _session, platform = _platform, events = _events });
                File.AppendAllText(Path.Combine(Path.GetTempPath(), "eventstat.log"), line + Environment.NewLine);
                return new EventStatResponse { Message = "ok" };
            }
            catch (IOException)
            {
                return null;
            }
        }
    }
}
