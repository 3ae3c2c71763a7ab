using Aoc.Collections;

namespace Aoc
{
	/// <summary>
	/// Command-line options, read against a spec such as "-h :b; -url :s;": ":b" is a flag and
	/// ":s" takes the next argument as its value.
	/// </summary>
	public static class Args
	{
		/// <summary>
		/// The options given, by name; an option not given reads as null.
		/// </summary>
		public static DSi<string> Opt = new DSi<string>();

		public static void ProcessOptions( string[] args, string spec )
		{
			DSi<string> kinds = new DSi<string>();
			foreach( string item in spec.Split( ';' ) )
				if( item == (rx)@"^\s*(\S+)\s*:([bs])\s*$" )
					kinds[rx.D1] = rx.D2;

			Opt = new DSi<string>();
			for( int i = 0; i < args.Length; i++ ) {
				string kind = kinds[args[i]];
				if( kind == null )
					throw (E)( "unknown option: " + args[i] );
				if( kind == "b" )
					Opt[args[i]] = "true";
				else if( i + 1 < args.Length )
					Opt[args[i]] = args[++i];
				else
					throw (E)( "missing value for option: " + args[i] );
			}
		}

		/// <summary>
		/// True when the option was given, as a flag or with a value.
		/// </summary>
		public static bool bopt( string name ) { return Opt.ContainsKey( name ); }
	}
}
