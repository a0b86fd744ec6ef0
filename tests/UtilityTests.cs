/*
 * Tests Utility.ReadWebFile against HttpListener servers on free loopback ports, once directly and
 * once through ConfStarter's proxy. Utility.UncompressFile is tested against zips built on the fly
 * in a random temp folder. Servers echo the requested path and zip entries hold their own names,
 * so each assertion shows which request or entry gave a result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace IxdaZo {
	public class UtilityTests {
		static int FreePort() {
			// Port 0 lets the system pick a free port, which is read back and released for the
			// listener.
			TcpListener probe = new TcpListener( IPAddress.Loopback, 0 );
			probe.Start();
			int port = ( (IPEndPoint)probe.LocalEndpoint ).Port;
			probe.Stop();
			return port;
		}

		// Answers count requests with "text of " and the path; the task gives the request lines' URLs.
		// The listener is left open: Mono's Stop writes a stray response on kept-alive connections.
		static Task<List<string>> Serve( string prefix, int count ) {
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add( prefix );
			listener.Start();
			return Task.Run( () => {
				List<string> urls = new List<string>();
				for ( int i = 0; i < count; i++ ) {
					HttpListenerContext context = listener.GetContext();
					urls.Add( context.Request.RawUrl );
					byte[] body = Encoding.UTF8.GetBytes( "text of " + context.Request.Url.AbsolutePath );
					// With true, Close blocks until the body is sent, ending this request before
					// the next GetContext.
					context.Response.Close( body, true );
				}
				return urls;
			} );
		}

		// Three reads in a row: each one must give its connection back.
		[Fact]
		public void ReadWebFileReadsEachFileOfOneServer() {
			// Tests share ConfStarter's static fields, so a flag left on by another test is
			// cleared here.
			ConfStarter.ProxyActivated = "False";
			string server = "http://127.0.0.1:" + FreePort() + "/";
			// The serving task is not awaited, and the three reads are answered by it in order.
			Serve( server, 3 );
			foreach ( string file in new[] { "version.txt", "news.txt", "polls.txt" } )
				Assert.Equal( "text of /" + file, Utility.ReadWebFile( server + file ) );
		}

		[Fact]
		public async Task ReadWebFileGoesThroughTheProxyWhenItIsOn() {
			int port = FreePort();
			ConfStarter.ProxyUrl = "http://127.0.0.1:" + port + "/";
			ConfStarter.NoProxyFor = "localhost";
			ConfStarter.ProxyActivated = "True";
			ConfStarter.RestartProxy();
			try {
				// The wildcard prefix accepts any Host, so the request for updates.example, sent
				// to the proxy port, is answered here.
				Task<List<string>> proxy = Serve( "http://*:" + port + "/", 1 );
				Assert.Equal( "text of /news.txt", Utility.ReadWebFile( "http://updates.example/news.txt" ) );
				// Through a proxy the request line carries the absolute URL, which RawUrl shows.
				Assert.Equal( new[] { "http://updates.example/news.txt" }, await proxy );
			}
			finally {
				ConfStarter.ProxyActivated = "False";
			}
		}

		static string Zip( string path, params string[] names ) {
			using ( ZipOutputStream zip = new ZipOutputStream( File.Create( path ) ) ) {
				foreach ( string name in names ) {
					zip.PutNextEntry( new ZipEntry( name ) );
					byte[] body = Encoding.UTF8.GetBytes( name );
					// Names ending in "/" are folder entries and get no data.
					if ( !name.EndsWith( "/" ) )
						zip.Write( body, 0, body.Length );
				}
			}
			return path;
		}

		[Fact]
		public void UncompressFileWritesEntriesAndRefusesToClimbOut() {
			string dir = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() ) + Path.DirectorySeparatorChar;
			string target = dir + "game" + Path.DirectorySeparatorChar;
			Directory.CreateDirectory( target );

			Utility.UncompressFile( Zip( dir + "update.zip", "data/", "data/a.txt", "readme.txt", "maps/b.txt" ), target );
			Assert.Equal( "data/a.txt", File.ReadAllText( target + "data/a.txt" ) );
			Assert.Equal( "readme.txt", File.ReadAllText( target + "readme.txt" ) );
			// "maps/" has no entry of its own.
			Assert.Equal( "maps/b.txt", File.ReadAllText( target + "maps/b.txt" ) );

			string bad = Zip( dir + "bad.zip", "../evil.txt" );
			Assert.Throws<IOException>( () => Utility.UncompressFile( bad, target ) );
			// "../evil.txt" would land in dir, beside game, so no file may appear there.
			Assert.False( File.Exists( dir + "evil.txt" ) );
		}
	}
}
