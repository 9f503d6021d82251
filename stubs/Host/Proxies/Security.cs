// Stand-in for the host's sign-in proxies (WebServiceProxies.FTMSecurity, WebServiceProxies.FamilySearch.FamilySearchSecurity/FamilySearchServices): sign-in state kept in memory, no sign-in dialog.
using System;

namespace WebServiceProxies
{
    /// <summary>The program's account sign-in. Login signs in at once (there is no server or dialog here) and raises LoginChanged.</summary>
    public static class FTMSecurity
    {
        private static bool _loggedIn;

        public static event EventHandler LoginChanged;

        public static bool IsLoggedIn => _loggedIn;

        /// <summary>Lets the next Login show the sign-in dialog; there is no dialog here, so nothing changes.</summary>
        public static void EnableLoginDialog() { }

        /// <summary>Refreshes the credentials of the current session; true when signed in.</summary>
        public static bool UpdateCredentialsWithCurrentContext() => _loggedIn;

        public static void Login(bool silent)
        {
            if (_loggedIn) return;
            _loggedIn = true;
            LoginChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>Signs out (as the host's Logout command does) and raises LoginChanged.</summary>
        public static void Logout()
        {
            if (!_loggedIn) return;
            _loggedIn = false;
            LoginChanged?.Invoke(null, EventArgs.Empty);
        }
    }
}

namespace WebServiceProxies.FamilySearch
{
    /// <summary>The FamilySearch sign-in. Login signs in at once and raises LoginChanged.</summary>
    public static class FamilySearchSecurity
    {
        private static bool _loggedIn;

        public static event EventHandler LoginChanged;

        public static bool IsLoggedIn => _loggedIn;

        public static void Login()
        {
            if (_loggedIn) return;
            _loggedIn = true;
            LoginChanged?.Invoke(null, EventArgs.Empty);
        }
    }

    /// <summary>Addresses of the FamilySearch web site.</summary>
    public static class FamilySearchServices
    {
        public const string FSLink = "https://www.familysearch.org/";

        public static string GetFSHistoricalRecordsURL(string personId) =>
            FSLink + "search/record/results?q.treePersonId=" + Uri.EscapeDataString(personId ?? string.Empty);
    }
}
