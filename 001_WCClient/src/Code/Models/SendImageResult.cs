/*
 * BaseModel result extended with image URL, thumbnail URL and media id.
 */
namespace WCClient.Code.Models
{
	public class SendImageResult : BaseModel
	{
		public string imageurl { get; set; }

		public string thumburl { get; set; }

		public string mediaid { get; set; }
	}
}
