// Stand-in for the I2 Localization asset's ScriptLocalization: the current language's texts by term, set by the host.
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
	public static class ScriptLocalization
	{
		static readonly Dictionary<string, string> s_Terms = new Dictionary<string, string>();
		static ScriptLocalization() { Host.OnReset += s_Terms.Clear; }

		// The term's text in the current language, "" for an unknown term.
		public static string Get(string term)
		{
			string text;
			return term != null && s_Terms.TryGetValue(term, out text) ? text : "";
		}

		// Host-facing: what the language source would hold.
		public static void SetTerm(string term, string text) { s_Terms[term] = text; }
	}
}
