using System;

namespace IxdaZo {
	/// <summary>
	/// A launcher's part: loads the settings, prints the update server's version, news and polls
	/// files, and given a zip and a target folder unpacks the update and saves the new version.
	/// </summary>
	class Example {
		static int Main( string[] args ) {
			if ( args.Length != 1 && args.Length != 3 ) {
				Console.Error.WriteLine( "usage: Example.exe CONFIG [UPDATE.zip TARGET/]" );
				return 2;
			}
			ConfStarter.LoadConfig( args[0] );
			string version = Utility.ReadWebFile( ConfStarter.ServerName + ConfStarter.VersionFile );
			Console.WriteLine( "Version: " + version );
			Console.WriteLine( "News: " + Utility.ReadWebFile( ConfStarter.ServerName + ConfStarter.NewsFile ) );
			Console.WriteLine( "Polls: " + Utility.ReadWebFile( ConfStarter.ServerName + ConfStarter.PollsFile ) );
			if ( args.Length == 3 ) {
				Utility.UncompressFile( args[1], args[2] );
				ConfStarter.CurrentVersion = version.Trim();
				ConfStarter.SaveConfig( args[0] );
				Console.WriteLine( "Unpacked " + args[1] + " into " + args[2] + "; version " + ConfStarter.CurrentVersion );
			}
			return 0;
		}
	}
}
