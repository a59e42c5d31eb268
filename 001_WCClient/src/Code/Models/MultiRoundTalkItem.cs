/*
 * Data holder for one talk record: name, mode, channel, questions and keywords text, passed value,
 * operator id and modify time.
 */
using System;

namespace WCClient.Code.Models
{
	public class MultiRoundTalkItem
	{
		public long id { get; set; }

		public string talkname { get; set; }

		public int mode { get; set; }

		public string questions { get; set; }

		public string keywords { get; set; }

		public int passed { get; set; }

		public long operatorid { get; set; }

		public DateTime modifytime { get; set; }

		public int channel { get; set; }
	}
}
