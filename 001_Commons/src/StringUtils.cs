/*
 * Text helpers that validate UPC check digits, take a first line, fill $token$ templates, reduce
 * amounts to digits and one point, and compare dotted version strings by their numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Commons
{
	public static class StringUtils
	{
		//1 2345 67890 5
		public static bool IsUpcString(string upc)
		{
			// 1 2 3 4 5 6 7 8 9 10 11 12 
			// Checking for 12 and 13 length upc's.
			int upclength = (upc == null ? 0 : upc.Length);
			
			// Only strings of 12 or 13 digits are checked.
			if (upclength != 13 && upclength != 12)
				return false;

		#region AreAllNumbers
			if (!upc.All(char.IsDigit))
				return false;
		#endregion

			// Moving left from the check digit, the digit beside it and every second one after
			// count three times. For 036000291452 the tripled digits sum to 14, giving 42, and the
			// others sum to 16. The total 58 leaves 8, and (10 - 8) % 10 = 2 matches the check
			// digit.
			int checkDigit = (int)Char.GetNumericValue(upc, upclength - 1); 
			int sumOfOddDigits = 0;
			int sumOfEvenDigits = 0;

			//1 3 5 7 9 11
			for (int x = upclength - 2; x >= 0; x = x - 2)
			{
				sumOfOddDigits = sumOfOddDigits + (int)Char.GetNumericValue(upc, x);
			}

			//2 4 6 8 10 12
			for (int x = upclength - 3; x >= 0; x = x - 2)
			{
				sumOfEvenDigits = sumOfEvenDigits + (int)Char.GetNumericValue(upc, x);
			}										
			return ((10 - ((sumOfOddDigits * 3 + sumOfEvenDigits) % 10)) % 10 == checkDigit);
		}

		public static string GetFirstLine(string text)
		{
			if (String.IsNullOrEmpty(text))
				return text;

			// Text up to the first CR or LF is returned, so a line ending in CR LF is cut at the
			// CR.
			int lineEnd = text.IndexOfAny(new char[] { '\r', '\n' });
			if (lineEnd != -1)
			{
				return text.Substring(0, lineEnd);
			}
			else
				return text;
		}

		public static string ProcessTemplate(string template, Dictionary<string, string> data)
		{
			// Each $name$ is replaced by data[name]; the lazy match stops at the next $, and a
			// missing or blank value leaves the token as written. With name mapped to Bob, "Hi
			// $name$" becomes "Hi Bob".
			return Regex.Replace(template, @"\$(.*?)\$", delegate(Match match)
			{
				String token = match.ToString();
								
				token = token.Substring(1, token.Length - 2);
				string replacement = data.ContainsKey(token) ? data[token] : null;
				return String.IsNullOrWhiteSpace(replacement) ? match.ToString() : replacement;
			});
		}

		public static string ValidateSum(string value)
		{
			if (String.IsNullOrWhiteSpace(value))
				return "";

		//leave only 1 separator and digits before and after
			bool separator = false;

			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// Keeps digits and the first '.', dropping everything else, so "1,234.56.7" becomes
			// "1234.567".
			foreach(char c in value)
			{	
				if (Char.IsDigit(c))
					sb.Append(c);
				else if (c == '.' && !separator)
				{
					sb.Append('.');
					separator = true;
				}
			}

			return sb.ToString();
		}

		#region Version Compare

		// < 0 : ver1 < ver2
		//   0 : ver1 == ver2
		// > 0 : ver1 > ver2
		public static int CompareVersions(string ver1, string ver2)
		{
			//null values are lower
			if (String.IsNullOrWhiteSpace(ver1))
				return String.IsNullOrWhiteSpace(ver2) ? 0 : -1;
			else if (String.IsNullOrWhiteSpace(ver2))
				return 1;

			ver1 = ver1.Trim();	
			ver2 = ver2.Trim();
			
			if (ver1 == ver2)
				return 0;

			// Parts are compared as integers, so 1.10 is above 1.9. When the shared parts match,
			// the version with more parts is higher, so 1.2 is below 1.2.0. A part that isn't a
			// number makes Int32.Parse throw a FormatException.
			string[] v1 = ver1.Split('.');			
			string[] v2 = ver2.Split('.');

			int v1len = v1.Length;
			int v2len = v2.Length;

			int maxlen = Math.Min(v1len, v2len);
			for (int i = 0; i < maxlen; i++)
			{
				int v1val = Int32.Parse(v1[i]);
				int v2val = Int32.Parse(v2[i]);
				if (v1val != v2val)
					return v1val < v2val ? -1 : 1;
			}

			//up to this point all same or not defined
			if (v1len == v2len)
				return 0;
			else
				return v1len < v2len ? -1 : 1;
		}
		#endregion
	}
}
