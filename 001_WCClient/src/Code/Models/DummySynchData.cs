/*
 * Carries one batch of sync data: an overall ticks value, then four lists (sessions, messages,
 * tracks, operators), each placed after its own long tick field. NoData tells whether the batch
 * holds any items at all.
 */
using System.Collections.Generic;

namespace WCClient.Code.Models
{
    public struct DummySynchData
    {
        public long ticks;

        public long sticks;

        public List<DummySessionItem> sessions;

        public long mticks;

        public List<MessageItem> msgs;

        public long tticks;

        public List<TrackItem> tracks;

        public long oticks;

        public List<DummyOperatorItem> operators;

        public bool NoData
        {
            get
            {
                // A null list and an empty list both count as empty, and the tick fields are never
                // read. So a default struct, whose lists are all null, reports true, as does one
                // with ticks set but no items.
                bool result;
                if (operators != null && operators.Count > 0)
                {
                    result = false;
                }
                else if (sessions != null && sessions.Count > 0)
                {
                    result = false;
                }
                else if (msgs != null && msgs.Count > 0)
                {
                    result = false;
                }
                else if (tracks != null && tracks.Count > 0)
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
                return result;
            }
        }
    }
}
