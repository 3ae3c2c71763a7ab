using System.Text.RegularExpressions;

namespace Aoc
{
	/// <summary>
	/// A pattern that a text is compared with: text == (rx)pattern is a regex match, and groups 1
	/// and 2 of the last match are D1 and D2.
	/// </summary>
	public class rx
	{
		public static string D1 { get; private set; }
		public static string D2 { get; private set; }

		readonly Regex regex_;

		protected rx( string pattern, RegexOptions options ) { regex_ = new Regex( pattern, options ); }

		public static explicit operator rx( string pattern ) { return new rx( pattern, RegexOptions.None ); }

		public static bool operator ==( string text, rx pattern )
		{
			Match m = pattern.regex_.Match( text );
			if( m.Success ) {
				D1 = m.Groups[1].Value;
				D2 = m.Groups[2].Value;
			}
			return m.Success;
		}

		public static bool operator !=( string text, rx pattern ) { return !( text == pattern ); }
	}

	/// <summary>
	/// A pattern matched without case: (rx)(rx_i)pattern.
	/// </summary>
	public class rx_i : rx
	{
		rx_i( string pattern ) : base( pattern, RegexOptions.IgnoreCase ) { }

		public static explicit operator rx_i( string pattern ) { return new rx_i( pattern ); }
	}
}
