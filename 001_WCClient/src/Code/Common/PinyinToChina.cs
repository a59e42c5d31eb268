/*
 * Translates lowercase pinyin province or city names into the matching names of a second list,
 * using two JSON lists of ProvinceCityItem read from the resource table. The lists are paired by
 * position, so item i of one matches item i of the other, and the same holds for each city index.
 * Empty input, an empty or missing list, or no match gives an empty string.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace WCClient.Code.Common
{
	public class ProvinceCityItem
	{
		public string name
		{
			get;
			set;
		}

		public List<string> cities
		{
			get;
			set;
		}
	}

	public class PinYinToChina
	{
		private static List<ProvinceCityItem> _pinyinList = null;

		private static List<ProvinceCityItem> _chinaList = null;

		/// <summary>
		/// Each get reads the resource string and deserializes it again, overwriting the static
		/// field, so every call inside the loops below rebuilds the list.
		/// </summary>
		public static List<ProvinceCityItem> PinYinList
		{
			get
			{
				string text = string.Empty;
				text = ResourceHost.ResourceTable.GetString(386130);
				_pinyinList = JsonConvert.DeserializeObject<List<ProvinceCityItem>>(text);
				return _pinyinList;
			}
		}

		public static List<ProvinceCityItem> ChinaList
		{
			get
			{
				string text = string.Empty;
				text = ResourceHost.ResourceTable.GetString(395548);
				_chinaList = JsonConvert.DeserializeObject<List<ProvinceCityItem>>(text);
				return _chinaList;
			}
		}

		public static string GetProvince(string province)
		{
			string result = string.Empty;
			if (string.IsNullOrEmpty(province))
			{
				result = string.Empty;
				return result;
			}
			if (PinYinList == null || PinYinList.Count == 0 || ChinaList == null || ChinaList.Count == 0)
			{
				result = string.Empty;
				return result;
			}
			// The input is lowercased because String.Compare is case-sensitive, so stored pinyin
			// names must be lowercase to match.
			province = province.ToLower();
			for (int i = 0; i < PinYinList.Count; i++)
			{
				bool flag = (String.Compare(PinYinList[i].name, province) == 0);
				if (flag)
				{
					result = ChinaList[i].name;
					return result;
				}
			}
			result = string.Empty;
			return result;
		}

		public static string GetCity(string city)
		{
			string result = string.Empty;
			if (string.IsNullOrEmpty(city))
			{
				result = string.Empty;
				return result;
			}
			if (PinYinList == null || PinYinList.Count == 0 || ChinaList == null || ChinaList.Count == 0)
			{
				result = string.Empty;
				return result;
			}
			city = city.ToLower();
			for (int i = 0; i < PinYinList.Count; i++)
			{
				bool flag = (String.Compare(PinYinList[i].name, city) == 0);
				if (flag)
				{
					result = ChinaList[i].name;
					return result;
				}
				// Cities of item i are checked only after its own name fails; a match at cities[j]
				// returns ChinaList[i].cities[j], so each paired item needs the same city order.
				for (int j = 0; j < PinYinList[i].cities.Count; j++)
				{
					if (String.Compare(PinYinList[i].cities[j], city) == 0)
					{
						result = ChinaList[i].cities[j];
						return result;
					}
				}
			}
			result = string.Empty;
			return result;
		}
	}
}
