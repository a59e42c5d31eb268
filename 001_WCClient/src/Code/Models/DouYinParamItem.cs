/*
 * Data holder pairing a parameter name with its value, plus id, op and seq.
 */
namespace WCClient.Code.Models
{
	public class DouYinParamItem
	{
		public long id { get; set; }

		public string paramname { get; set; }

		public string paramvalue { get; set; }

		public string paramother { get; set; }

		public string op { get; set; }

		public int seq { get; set; }
	}
}
