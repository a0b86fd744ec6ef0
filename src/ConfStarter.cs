/*
 * Keeps the program's settings as static strings read from and written back to one XML file, with
 * each setting stored in a Value attribute. LoadConfig parses the file into a shared document,
 * copies each setting out, then calls RestartProxy to rebuild the proxy from the new values.
 * SaveConfig writes the fields back into that same document before saving it, so LoadConfig must
 * have succeeded first. Either method reports a failure with a message box instead of throwing.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Net;

namespace IxdaZo {
	class ConfStarter {
		/// <summary>
		/// Filled by LoadConfig and reused by SaveConfig, so a save only updates elements that the
		/// last loaded file already had.
		/// </summary>
		static XmlDocument doc = new XmlDocument();		
		static public string CurrentVersion = string.Empty;
		static public string ServerName = string.Empty;
		static public string VersionFile = string.Empty;
		static public string NewsFile = string.Empty;
		static public string PollsFile = string.Empty;
		static public string Performance = string.Empty;
		/// <summary>
		/// Used until a successful load replaces them.
		/// </summary>
		static public string ScreenWidth = "800";
		static public string ScreenHeight = "600";
		static public string Windowed = string.Empty;
		static public string ProxyUrl = string.Empty;
		static public string ProxyActivated = string.Empty;
		static public string ProxyUsername = string.Empty;
		static public string ProxyPassword = string.Empty;
		static public string NoProxyFor = string.Empty;
		/// <summary>
		/// Built only by RestartProxy. It stays null until a load finds ProxyActivated set to
		/// "True".
		/// </summary>
		static public WebProxy Proxy = null;

		public static void LoadConfig( string filename ) {
			try {
				doc.Load( filename );
				// Each setting is read from the first element with that tag. A missing element or
				// attribute throws, which leaves the fields read so far updated and the rest
				// unchanged. The proxy is then not rebuilt.
				CurrentVersion = doc.GetElementsByTagName( "CurrentVersion" )[0].Attributes["Value"].Value;
				ServerName = doc.GetElementsByTagName( "ServerName" )[0].Attributes["Value"].Value;
				VersionFile = doc.GetElementsByTagName( "VersionFile" )[0].Attributes["Value"].Value;
				NewsFile = doc.GetElementsByTagName( "NewsFile" )[0].Attributes["Value"].Value;
				PollsFile = doc.GetElementsByTagName( "PollsFile" )[0].Attributes["Value"].Value;
				Performance = doc.GetElementsByTagName( "Performance" )[0].Attributes["Value"].Value;
				Windowed = doc.GetElementsByTagName( "Windowed" )[0].Attributes["Value"].Value;
				ScreenWidth = doc.GetElementsByTagName( "ScreenWidth" )[0].Attributes["Value"].Value;
				ScreenHeight = doc.GetElementsByTagName( "ScreenHeight" )[0].Attributes["Value"].Value;
				ProxyUrl = doc.GetElementsByTagName( "ProxyUrl" )[0].Attributes["Value"].Value;
				ProxyActivated = doc.GetElementsByTagName( "ProxyActivated" )[0].Attributes["Value"].Value;
				ProxyUsername = doc.GetElementsByTagName( "ProxyUsername" )[0].Attributes["Value"].Value;
				ProxyPassword = doc.GetElementsByTagName( "ProxyPassword" )[0].Attributes["Value"].Value;
				NoProxyFor = doc.GetElementsByTagName( "NoProxyFor" )[0].Attributes["Value"].Value;
				RestartProxy();
			}
			catch ( Exception ) {
				MessageBox.Show( "Error loading the configuration file: " + filename );
			}
		}

		public static void SaveConfig( string filename ) {
			try {
				// If no file was loaded, the element lookup fails and the error message is shown
				// instead.
				doc.GetElementsByTagName( "CurrentVersion" )[0].Attributes["Value"].Value = CurrentVersion;
				doc.GetElementsByTagName( "ServerName" )[0].Attributes["Value"].Value = ServerName;
				doc.GetElementsByTagName( "VersionFile" )[0].Attributes["Value"].Value = VersionFile;
				doc.GetElementsByTagName( "NewsFile" )[0].Attributes["Value"].Value = NewsFile;
				doc.GetElementsByTagName( "PollsFile" )[0].Attributes["Value"].Value = PollsFile;
				doc.GetElementsByTagName( "Performance" )[0].Attributes["Value"].Value = Performance;
				doc.GetElementsByTagName( "Windowed" )[0].Attributes["Value"].Value = Windowed;
				doc.GetElementsByTagName( "ScreenWidth" )[0].Attributes["Value"].Value = ScreenWidth;
				doc.GetElementsByTagName( "ScreenHeight" )[0].Attributes["Value"].Value = ScreenHeight;
				doc.GetElementsByTagName( "ProxyUrl" )[0].Attributes["Value"].Value = ProxyUrl;
				doc.GetElementsByTagName( "ProxyActivated" )[0].Attributes["Value"].Value = ProxyActivated;
				doc.GetElementsByTagName( "ProxyUsername" )[0].Attributes["Value"].Value = ProxyUsername;
				doc.GetElementsByTagName( "ProxyPassword" )[0].Attributes["Value"].Value = ProxyPassword;
				doc.GetElementsByTagName( "NoProxyFor" )[0].Attributes["Value"].Value = NoProxyFor;
				doc.Save( filename );
			}
			catch ( Exception ) {
				MessageBox.Show( "Error saving the configuration file: " + filename );
			}
		}

		public static void RestartProxy() {
			// This is an exact, case-sensitive match, so "true" leaves the proxy unchanged.
			if ( ProxyActivated == "True" ) {
				// The second argument makes local addresses skip the proxy.
				Proxy = new WebProxy( ProxyUrl, true );
				Proxy.Credentials = new NetworkCredential( ProxyUsername, ProxyPassword );
				// For example, "a.local;b.local" gives two bypass patterns.
				Proxy.BypassList = NoProxyFor.Split( ';' );
			}
		}
	}
}
