/*
 * Plain data holder for chat statistics: four integer counts, plus two rates stored as strings
 * rather than numbers.
 */
namespace WCClient.Code.Models
{
	public class StatisticsChatItem
	{
		public int visitcount { get; set; }

		public int chatcount { get; set; }

		public int validchat { get; set; }

		public int msgcount { get; set; }

		public string chatrate { get; set; }

		public string validrate { get; set; }
	}
}
