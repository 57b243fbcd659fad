/*
 * Turns a pattern with * and ? into an anchored regex, escaping every other character, and builds
 * a Regex from it.
 */
using System;
using System.Text.RegularExpressions;

namespace Telmevio.Common
{
	public class Wildcard : Regex
	{
		public Wildcard(string pattern)
			: base(WildcardToRegex(pattern)) { }

		public Wildcard(string pattern, RegexOptions options)
			: base(WildcardToRegex(pattern), options) { }

		public static String WildcardToRegex(string pattern)
		{
			return "^" + Regex.Escape(pattern.Trim()).
							 Replace("\\*", ".*").
							 Replace("\\?", ".") + "$";
		}
	}
}
