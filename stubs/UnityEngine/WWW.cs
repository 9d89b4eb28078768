// Stand-in for Unity's UnityEngine.WWW: the level server is not here; an http:// request is answered at once from a local folder (BTM_SERVER_DIR, else "server" under Application.persistentDataPath), never from the network.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class WWW
	{
		// The server's page that lists its level files.
		private const string kListingPage = "listFiles.php";

		// The answer is there as soon as the request is made.
		public bool isDone
		{
			get { return true; }
		}

		// Set when the request succeeded.
		public string text { get; private set; }

		// Set when the request failed; null on success.
		public string error { get; private set; }

		public WWW(string url)
		{
			Uri uri;
			// Only absolute http URLs get an answer here; Unity's WWW also fetches https and file
			// URLs.
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.Scheme != Uri.UriSchemeHttp)
			{
				error = "unsupported URL: " + url;
				return;
			}

			string folder = serverFolder();
			if (!Directory.Exists(folder))
			{
				error = "level server folder not found: " + folder;
				return;
			}

			// only the last part of the path names something in the folder
			string name = Uri.UnescapeDataString(uri.Segments[uri.Segments.Length - 1]);
			if (name == kListingPage)
			{
				// the file names, '|' between them
				var names = Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal);
				text = string.Join("|", names);
				return;
			}

			string path = Path.Combine(folder, name);
			if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !File.Exists(path))
			{
				error = "404 Not Found";
				return;
			}
			text = File.ReadAllText(path);
		}

		private static string serverFolder()
		{
			string folder = Environment.GetEnvironmentVariable("BTM_SERVER_DIR");
			return string.IsNullOrEmpty(folder) ? Path.Combine(Application.persistentDataPath, "server") : folder;
		}
	}
}
