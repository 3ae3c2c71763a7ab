using System.IO;

namespace Aoc.Utils
{
	public static class Sys
	{
		/// <summary>
		/// Deletes every file and folder inside dir; dir itself stays.
		/// </summary>
		public static void EmptyDir( string dir )
		{
			foreach( string f in Directory.GetFiles( dir ) )
				File.Delete( f );
			foreach( string d in Directory.GetDirectories( dir ) )
				Directory.Delete( d, true );
		}
	}
}
