/*
 * String helpers: turning null into empty with optional line-break replacement, cropping by word
 * count or by length with an ellipsis, and capitalizing the first letter of each word under a
 * given culture.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace IxleRio.Publishing.Mobile
{
	internal static class TextUtility
	{
		private static readonly Regex _newLineRegex = new Regex(@"\r\n|\r|\n", RegexOptions.CultureInvariant);
		private static readonly Regex _whitespaceRegex = new Regex(@"\s+", RegexOptions.CultureInvariant);

		public static string SanitizeText(string text)
		{
			return SanitizeText(text, null);
		}

		/// <summary>
		/// Null becomes empty and skips replacement. Each CRLF, CR or LF counts as one break, so
		/// "a\r\nb" with " " gives "a b".
		/// </summary>
		public static string SanitizeText(string text, string newLineSubstitute)
		{
			if (text == null)
			{
				text = "";
			}
			else if (newLineSubstitute != null)
			{
				text = _newLineRegex.Replace(text, newLineSubstitute);
			}
			return text;
		}

		/// <summary>
		/// Cuts at the maxWords-th whitespace run: with maxWords 2, "one two three four" gives "one
		/// two...". Text with fewer runs than maxWords is returned unchanged.
		/// </summary>
		public static string CropText(string text, int maxWords)
		{
			MatchCollection matches = _whitespaceRegex.Matches(text);
			if (matches.Count < maxWords)
			{
				return text;
			}
			return text.Substring(0, matches[maxWords - 1].Index) + "...";
		}

		public static string CropTextByLength(string text, int maxLength)
		{
			if (text.Length > maxLength)
			{
				if (maxLength > 3)
				{
					text = text.Substring(0, maxLength - 3) + "...";
				}
				else if (maxLength > 0)
				{
					text = text.Substring(0, maxLength);
				}
			}

			return text;
		}

		/// <summary>
		/// Lowercases everything, then uppercases each letter at the start or after a non-letter,
		/// so "HELLO wORLD" becomes "Hello World". The extra i-- skips the preceding character,
		/// which is already known not to be a letter.
		/// </summary>
		public static string ToFirstCapitals(this string text, CultureInfo cultureInfo)
		{
			StringBuilder sb = new StringBuilder(text.ToLower(cultureInfo));
			for (int i = sb.Length - 1; i >= 0; i--)
			{
				if (char.IsLetter(sb[i]))
				{
					if (i == 0 || !char.IsLetter(sb[i - 1]))
					{
						sb[i] = char.ToUpper(sb[i], cultureInfo);
						i--;
					}
				}
			}
			return sb.ToString();
		}
	}
}
