/*
 * Pairs one string key with one string value; both start null and are stored as given.
 */
namespace WCClient.Code.Models
{
	public class KeyValueItem
	{
		private string _key;

		private string _value;

		public string key
		{
			get
			{
				return this._key;
			}
			set
			{
				this._key = value;
			}
		}

		public string value
		{
			get
			{
				return this._value;
			}
			set
			{
				this._value = value;
			}
		}
	}
}
