using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Web.UI;

namespace Beldavia.Data
{
	/// <summary>
	/// Binds the parameters enclosed within double brackets, such as [[Name]], in a text: from
	/// a dictionary (a HashtableString) by key, or from any other object's members.
	/// </summary>
	public static class BindEvaluator
	{
		private static readonly Regex ParameterPattern = new Regex(@"\[\[(.+?)\]\]");

		public static string Eval(string text, object data)
		{
			return ParameterPattern.Replace(text, delegate(Match match)
			{
				string name = match.Groups[1].Value.Trim();
				IDictionary dictionary = data as IDictionary;
				object value = dictionary != null ? dictionary[name] : DataBinder.Eval(data, name);
				return Convert.ToString(value);
			});
		}
	}
}
