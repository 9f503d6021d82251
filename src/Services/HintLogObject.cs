/*
 * Records the timing and outcome of one web request made for a person. The constructor captures
 * the person's id and the ids of the linked FamilySearch persons. RequestWillSend must run first
 * to reset the fields and start the clock. Then either RequestDidComplete or RequestDidFail stores
 * the HTTP status or the exception status, measures the elapsed milliseconds and passes this
 * object to the hint log service.
 */
using TaldaTor.Shared.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using WebServiceProxies.FamilySearch;

namespace FTM.Research.Services
{
    internal class HintLogObject
        : IRequestLogging
    {
        public PersonID PrimaryPersonId { get => _personID; }
        public IEnumerable<PersonID> AllPersonIds
        {
            get => _personIDs;
        }
        public int Duration { get => _duration_mSecs;}
        public HttpStatusCode StatusHttp { get => _statusHttp; }
        public WebExceptionStatus StatusException { get => _statusException; }

        PersonID _personID;
        IList<PersonID> _personIDs;

        DateTime _startTime;
        int _duration_mSecs;
        HttpStatusCode _statusHttp;
        WebExceptionStatus _statusException;

        public HintLogObject(IPerson person)
        {
            _personID = person.ID;
            _personIDs = new List<PersonID>(person.GetFamilySearchLinkedPersons().Select(p => p.ID));
        }

        public void RequestWillSend()
        {
            // Duration stays -1 until the request finishes; the status of whichever outcome is not
            // reported stays at its reset value.
            _duration_mSecs = -1;
            _statusHttp = 0;
            _statusException = WebExceptionStatus.Success;
            _startTime = DateTime.Now;
        }

        public void RequestDidComplete(HttpWebResponse response)
        {
            _statusHttp = response.StatusCode;
            onRequestFinished();
        }
        public void RequestDidFail(WebException e)
        {
            _statusException = e.Status;
            onRequestFinished();
        }

        private void onRequestFinished()
        {
            var d = DateTime.Now - _startTime;
            // Example: a request started at 10:00:00.000 that finishes at 10:00:01.250 gives 1250.
            _duration_mSecs = (int)d.TotalMilliseconds;
            // The null-conditional call skips logging when no service instance is returned.
            FTM.Research.Services.HintsLogService.Service()?.AddLogEntryWithObject(this);
        }
    }
}
