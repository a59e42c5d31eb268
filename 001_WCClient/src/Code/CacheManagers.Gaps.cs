using System;
using System.Collections.Generic;
using System.Data;
using WCClient.Code.Models;

namespace WCClient.Code
{
    // Members the main window's copies call on the cache managers under names this copy of the
    // managers doesn't use.
    public partial class SettingCacheManager
    {
        /// <summary>Where clause of the dictionary entries of one kind: append the kind.</summary>
        public const string cache_suffix_data = "kind = ";

        private static Dictionary<string, object> lists = new Dictionary<string, object>();

        /// <summary>The same as ResetMPAccessToken: the next request fetches a new token.</summary>
        public static bool ClearMPAccessToken()
        {
            return ResetMPAccessToken();
        }

        /// <summary>Keeps a list under its name (+ suffix). GetCacheList of this copy serves only the
        /// dictionary, so a list kept here is not read back through it.</summary>
        public static void SetCacheList<T>(string name, string suffix, List<T> list)
        {
            lock (lists)
            {
                lists[name + suffix] = list;
            }
        }
    }

    public partial class SessionCacheManager
    {
        /// <summary>Drops the cached sessions with this session id.</summary>
        public static void DeleteCacheModel(string sessionid)
        {
            readWriteLock.EnterWriteLock();
            try
            {
                if (ds == null) return;
                foreach (DataRow row in ds.ChatSession.Select("sessionid = " + long.Parse(sessionid)))
                {
                    row.Delete();
                }
                ds.ChatSession.AcceptChanges();
            }
            finally { readWriteLock.ExitWriteLock(); }
        }
    }

    public partial class MessageCacheManager
    {
        /// <summary>Drops every cached message.</summary>
        public static void DeleteCacheModel()
        {
            Clear();
        }
    }

    /// <summary>The built code keeps no cache of recent contacts (the list comes from the server each
    /// time), so there is nothing to delete.</summary>
    public static class RecentContactCacheManager
    {
        public static void DeleteCacheModel()
        {
        }
    }
}
