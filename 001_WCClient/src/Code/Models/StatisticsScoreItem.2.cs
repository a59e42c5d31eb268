/*
 * Holds chat and score counts, a score rate stored as a string, and separate tallies for good,
 * general and bad scores.
 */
namespace WCClient.Code.Models
{
	public class StatisticsScoreItem
	{
		public int chatcount { get; set; }

		public int scorecount { get; set; }

		public string scorerate { get; set; }

		public int scoregood { get; set; }

		public int scoregeneral { get; set; }

		public int scorebad { get; set; }
	}
}
