namespace WCClient.Code.Models
{
    /// <summary>The visit columns HTrackData writes into the htrack table beside the page view.</summary>
    public partial class HTrackItem
    {
        public int accessway { get; set; }
        public string ip { get; set; }
        public string iplocation { get; set; }
        public string visitway { get; set; }
        public string searchkey { get; set; }
        public string searchengine { get; set; }
        public int sessiontype { get; set; }
    }
}
