/*
 * Keeps a regex match only if its text also matches a second, case-insensitive pattern looked up
 * by number in a string table, returning that text or else an empty string.
 */
using System;
using System.Text.RegularExpressions;

namespace WCClient.Code.Common
{
	public partial class CheckData
	{
		[Serializable]
		private sealed partial class MatchFilter
		{
			internal string ExtractMatch(Match match)
			{
				string text = match.ToString();
				// A new compiled Regex is built on every call.
				Regex regex = new Regex((string)GetPattern(482464), RegexOptions.IgnoreCase | RegexOptions.Compiled);
				string result;
				if (IsRegexMatch(regex, text))
				{
					result = text;
				}
				else
				{
					result = "";
				}
				return result;
			}

			internal static object GetPattern(int A_0)
			{
				return StringTable.ResourceLookup.GDW0hjWIw4Y(A_0);
			}

			/// <summary>
			/// Arguments of the wrong type throw InvalidCastException.
			/// </summary>
			internal static bool IsRegexMatch(object A_0, object A_1)
			{
				return ((Regex)A_0).IsMatch((string)A_1);
			}
		}
	}
}
