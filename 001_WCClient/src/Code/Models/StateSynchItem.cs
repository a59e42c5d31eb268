using System;
using System.Collections.Generic;

namespace WCClient.Code.Models
{
    /// <summary>The operator's state the main window fetches at start: the employee and the activity list.</summary>
    public class StateSynchItem
    {
        public bool success { get; set; }
        public EmployeeItem employee { get; set; }
        public List<ActivityItem> activities { get; set; }

        /// <summary>Asks the server; a failed request answers success = false.</summary>
        public StateSynchItem GetSynchData(long operatorid)
        {
            return SynchCommonData.SynchState(operatorid) ?? new StateSynchItem();
        }
    }

    public class EmployeeItem
    {
        public string Realname { get; set; }
        public long OperatorId { get; set; }
    }

    public class ActivityItem
    {
        public string PosterUrl { get; set; }
        public string LocalPosterUrl { get; set; }
    }
}
