using System.Data;
using WCClient.Code.Models;

namespace WCClient.Code.DS
{
    /// <summary>Page tracks of the open sessions.</summary>
    public class DSTrackCache : DataSet
    {
        public CacheTable ChatTrack { get; private set; }

        public DSTrackCache() : base("DSTrackCache")
        {
            Tables.Add(ChatTrack = new CacheTable("ChatTrack", null, typeof(TrackItem)));
        }
    }
}
