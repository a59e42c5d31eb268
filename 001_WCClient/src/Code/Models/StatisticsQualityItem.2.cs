/*
 * Holds four integer counts, one per quality level: invalid, general, good and best.
 */
namespace WCClient.Code.Models
{
	public class StatisticsQualityItem
	{
		public int invalidcount { get; set; }

		public int generalcount { get; set; }

		public int goodcount { get; set; }

		public int bestcount { get; set; }
	}
}
