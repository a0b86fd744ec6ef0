/*
 * Checks ConfStarter against the shipped config.xml by reading and setting its fourteen public
 * static string fields through reflection, in the order of Names. The tests expect LoadConfig to
 * stop with a dialog at the first missing element, SaveConfig to write nothing when it shows a
 * dialog, and RestartProxy to build a proxy only for "True". Parallel runs are off because these
 * tests and UtilityTests change the same static fields.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace IxdaZo {
	public class ConfStarterTests {
		static readonly string[] Names = { "CurrentVersion", "ServerName", "VersionFile", "NewsFile", "PollsFile", "Performance",
			"Windowed", "ScreenWidth", "ScreenHeight", "ProxyUrl", "ProxyActivated", "ProxyUsername", "ProxyPassword", "NoProxyFor" };
		/// <summary>
		/// These are the values, index for index with Names, that loading the shipped config.xml is
		/// expected to give.
		/// </summary>
		static readonly string[] Shipped = { "1.0", "http://localhost:8080/", "version.txt", "news.txt", "polls.txt", "High",
			"False", "1024", "768", "", "False", "", "", "" };

		static string[] Fields() {
			return Names.Select( n => (string)typeof( ConfStarter ).GetField( n ).GetValue( null ) ).ToArray();
		}

		static void SetFields( string[] values ) {
			for ( int i = 0; i < Names.Length; i++ )
				typeof( ConfStarter ).GetField( Names[i] ).SetValue( null, values[i] );
		}

		// Runs the call while a timer closes any dialog it opens; tells whether one was shown.
		static bool Dialog( Action call ) {
			bool shown = false;
			// A Windows Forms timer ticks only while messages are pumped, such as inside a modal
			// dialog's loop, so a call that opens nothing leaves shown false.
			using ( Timer timer = new Timer { Interval = 100 } ) {
				timer.Tick += ( s, e ) => {
					// ToList takes a snapshot, because closing a form changes the collection being
					// walked.
					foreach ( Form form in Application.OpenForms.Cast<Form>().ToList() ) {
						shown = true;
						form.Close();
					}
				};
				timer.Start();
				call();
			}
			return shown;
		}

		// A copy of the shipped settings file, without the element named by drop.
		static string Copy( string drop ) {
			XmlDocument doc = new XmlDocument();
			doc.Load( "config.xml" );
			// The list from GetElementsByTagName is live, so it is copied before nodes are
			// removed.
			foreach ( XmlNode node in doc.GetElementsByTagName( drop ).Cast<XmlNode>().ToList() )
				node.ParentNode.RemoveChild( node );
			string path = Path.GetTempFileName();
			doc.Save( path );
			return path;
		}

		[Fact]
		public void LoadSetsEveryFieldOrStopsAtAMissingElement() {
			Assert.False( Dialog( () => ConfStarter.LoadConfig( "config.xml" ) ) );
			Assert.Equal( Shipped, Fields() );

			// With ProxyActivated set to "True", a proxy rebuilt during the load would leave Proxy
			// non-null.
			string[] old = Names.Select( n => n == "ProxyActivated" ? "True" : "old" ).ToArray();
			SetFields( old );
			ConfStarter.Proxy = null;
			Assert.True( Dialog( () => ConfStarter.LoadConfig( Copy( "ScreenWidth" ) ) ) );
			// ScreenWidth is index 7, so the seven fields before it take shipped values while it
			// and the six after it keep "old".
			Assert.Equal( Shipped.Take( 7 ).Concat( old.Skip( 7 ) ), Fields() );
			Assert.Null( ConfStarter.Proxy );
		}

		[Fact]
		public void SaveKeepsChangesOrWritesNothingWhenAnElementIsMissing() {
			string path = Path.GetTempFileName();
			File.Copy( "config.xml", path, true );
			Assert.False( Dialog( () => ConfStarter.LoadConfig( path ) ) );
			ConfStarter.CurrentVersion = "1.1";
			ConfStarter.NoProxyFor = "localhost";
			Assert.False( Dialog( () => ConfStarter.SaveConfig( path ) ) );
			// Setting every field to "x" makes the reload prove that both changes came from the
			// file.
			SetFields( Names.Select( n => "x" ).ToArray() );
			Assert.False( Dialog( () => ConfStarter.LoadConfig( path ) ) );
			string[] expected = (string[])Shipped.Clone();
			expected[0] = "1.1";
			expected[13] = "localhost";
			Assert.Equal( expected, Fields() );

			Assert.True( Dialog( () => ConfStarter.LoadConfig( Copy( "NoProxyFor" ) ) ) );
			string target = path + ".saved";
			// The save is expected to show a dialog and create no file at the new path.
			Assert.True( Dialog( () => ConfStarter.SaveConfig( target ) ) );
			Assert.False( File.Exists( target ) );
		}

		[Fact]
		public void RestartProxyBuildsTheProxyOnlyForExactTrue() {
			ConfStarter.ProxyUrl = "http://proxy.example:3128/";
			ConfStarter.ProxyUsername = "user";
			ConfStarter.ProxyPassword = "secret";
			ConfStarter.NoProxyFor = @"localhost;10\.0\..*";
			ConfStarter.ProxyActivated = "True";
			// Proxy is cleared first, so a proxy left by an earlier test cannot pass these checks.
			ConfStarter.Proxy = null;
			ConfStarter.RestartProxy();
			WebProxy proxy = ConfStarter.Proxy;
			Assert.Equal( new Uri( "http://proxy.example:3128/" ), proxy.Address );
			Assert.True( proxy.BypassProxyOnLocal );
			NetworkCredential credential = proxy.Credentials.GetCredential( proxy.Address, "Basic" );
			Assert.Equal( "user", credential.UserName );
			Assert.Equal( "secret", credential.Password );
			Assert.Equal( new[] { "localhost", @"10\.0\..*" }, proxy.BypassList );

			// Lowercase "true" builds no proxy, so the flag is compared exactly.
			ConfStarter.ProxyActivated = "true";
			ConfStarter.Proxy = null;
			ConfStarter.RestartProxy();
			Assert.Null( ConfStarter.Proxy );
		}
	}
}
