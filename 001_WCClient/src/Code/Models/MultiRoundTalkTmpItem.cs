/*
 * Bundles a single MultiRoundTalkItem with a list of MultiRoundTalkSubItem entries.
 */
using System.Collections.Generic;

namespace WCClient.Code.Models
{
	public class MultiRoundTalkTmpItem
	{
		public MultiRoundTalkItem talkitem { get; set; }

		public List<MultiRoundTalkSubItem> talksubs { get; set; }
	}
}
