/*
 * Data holder for one talk sub-entry, carrying its talkid, subname, words, recommends, nextmode,
 * waittime and seq.
 */
namespace WCClient.Code.Models
{
	public class MultiRoundTalkSubItem
	{
		public long id { get; set; }

		public long talkid { get; set; }

		public string subname { get; set; }

		public string words { get; set; }

		public string recommends { get; set; }

		public int nextmode { get; set; }

		public int waittime { get; set; }

		public int seq { get; set; }
	}
}
