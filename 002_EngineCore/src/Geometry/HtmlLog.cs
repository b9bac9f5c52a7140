/*
 * Turns an object into HTML log text through Format; FormatLine supplies a newline-plus-BR
 * separator, and Write sends the formatted text to TraceLog.Debug.
 */
using System;


namespace Geometry
{
	/// <summary>
	/// Formats objects as HTML log text.
	/// </summary>
	public sealed class HtmlLog
	{
		public static string Format(object value, string separator)
		{
			throw new Exception();
		}

		public static string FormatLine(object value)
		{
			return Format(value, "\n<BR>");
		}

		public static void Write(object value, string separator)
		{
			TraceLog.Debug(Format(value, separator));
		}
	}


	public sealed class Placeholder
	{
	}
}
