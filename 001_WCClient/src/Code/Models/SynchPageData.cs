/*
 * Bundles lists of sessions, unread messages, operators, messages and tracks with the current
 * session into one payload.
 */
using System.Collections.Generic;




namespace WCClient.Code.Models
{
    public class SynchPageData
    {
        public List<SessionItem> sessions { get; set; }

        public List<UnreadMessage> unreads { get; set; }

        public List<OperatorItem> operators { get; set; }

        public SessionItem CurrentSession { get; set; }

        public List<MessageItem> Messages { get; set; }

        public List<TrackItem> Tracks { get; set; }

        /// <summary>
        /// True only when CurrentSession is null and every list is null or has no items, so a null
        /// list and an empty list count the same.
        /// </summary>
        public bool IsEmpty { get => (sessions == null || sessions.Count == 0) && (unreads == null || unreads.Count == 0) && (operators == null || operators.Count == 0) && CurrentSession == null && (Messages == null || Messages.Count == 0) && (Tracks == null || Tracks.Count == 0); }

        public SynchPageData()
        {
        }
    }
}
