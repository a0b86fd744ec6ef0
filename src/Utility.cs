/*
 * Fetches a URL's body as text, optionally through the configured proxy, and extracts a zip
 * archive entry by entry into a folder. Each entry's path is resolved against the target folder,
 * and extraction stops with an IOException if an entry would land outside it.
 */
using System;
using System.Net;
using System.IO;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;

namespace IxdaZo
{
    class Utility
    {
        public static string ReadWebFile(string url)
        {
            WebRequest Req = WebRequest.Create(url);
            // The proxy setting is a string, so only the exact text "True" turns the proxy on.
            if (ConfStarter.ProxyActivated == "True")
            {
                Req.Proxy = ConfStarter.Proxy;
            }
            using (WebResponse Rep = Req.GetResponse())
            {
                Stream ReponseRecue = Rep.GetResponseStream();
                StreamReader SR = new StreamReader(ReponseRecue);
                return SR.ReadToEnd();
            }
        }

        public static void UncompressFile(string sourceZipPath, string targetFolderPath)
        {
            ZipInputStream S = new ZipInputStream(File.OpenRead(sourceZipPath));
            ZipEntry entry;

            try
            {
                while ((entry=S.GetNextEntry())!=null)
                {
                    // Throws before anything is written, so an entry resolving outside the target
                    // aborts the rest of the extraction.
                    string entry_path = ResolveEntryPath(targetFolderPath, entry.Name);

                    if (entry.IsDirectory)
                        Directory.CreateDirectory(entry_path);
                    else
                    {
                        int size = 2048;
                        byte[] data = new byte[size];
                        // Zips may hold files in subfolders without an entry for the folder itself.
                        Directory.CreateDirectory(Path.GetDirectoryName(entry_path));
                        using (FileStream stream = new FileStream(entry_path, FileMode.Create))
                        {
                            // Copies the entry in chunks of up to 2048 bytes until Read returns 0
                            // at the entry's end.
                            while ((size = S.Read(data, 0, data.Length)) > 0)
                                stream.Write(data, 0, size);
                        }
                    }

                }
            }
            finally
            {
                S.Close();
            }
        }

        private static string ResolveEntryPath(string targetFolderPath, string entryName)
        {
            // Appending "_" lets GetDirectoryName yield the target folder itself: "C:\out\"
            // becomes "C:\out\_", whose directory is "C:\out".
            string root = Path.GetDirectoryName(Path.GetFullPath(targetFolderPath + "_"));
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            // Plain concatenation assumes the target ends with a separator. Entry "..\x.txt" under
            // "C:\out\" resolves to "C:\x.txt", which fails the prefix check.
            string full = Path.GetFullPath(targetFolderPath + entryName);
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Zip entry is outside the target folder: " + entryName);
            return full;
        }
    }
}
