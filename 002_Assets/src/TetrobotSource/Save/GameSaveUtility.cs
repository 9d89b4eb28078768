using System;
using System.IO;
using UnityEngine;

public static class GameSaveUtility
{
	// constants
	public const string productName = "Tetrobot and Co";
	private static string _productFolder = null; // save folder for the app (contains shared and profile sub-folder)

	// properties
	public static string productFolder
	{
		get
		{
			// Resolved once, then cached for the rest of the session.
			if (_productFolder == null)
			{
				_productFolder = querySavedGamesFolder();
				if (string.IsNullOrEmpty(_productFolder))
				{
					//unable to get shared folder, fall back to application data folder (doesn't support cloud services but at least it won't cause any crash)
					_productFolder = Application.persistentDataPath;
				}
				else
				{
					//append product name
					_productFolder = Path.Combine(_productFolder, productName);
				}
			}

			return _productFolder;
		}
	}

	// methods
	public static string getFilePath (string _fileName)
	{
		return Path.Combine(productFolder, _fileName);
	}

	public static string readFile (string _fileName)
	{
		string path = getFilePath(_fileName);
		// A missing file reads as an empty string, while readFileBytes returns null.
		return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
	}

	public static void writeFile (string _fileName, string _content)
	{
		string path = getFilePath(_fileName);
		// The folder must exist before writing, since WriteAllText does not create directories.
		path.createDirectory();
		File.WriteAllText(path, _content);
	}

	public static void deleteFile (string _fileName)
	{
		string path = getFilePath(_fileName);
		if (File.Exists(path))
		{
			File.Delete(path);
		}
	}

	public static byte[] readFileBytes (string _fileName)
	{
		string path = getFilePath(_fileName);
		return File.Exists(path) ? File.ReadAllBytes(path) : null;
	}

	public static void writeFileBytes (string _fileName, byte[] _content)
	{
		string path = getFilePath(_fileName);
		path.createDirectory();
		File.WriteAllBytes(path, _content);
	}

	public static string querySavedGamesFolder ()
	{
		// Known folders exist from Windows 6.0 on; older versions go straight to the documents
		// fallback.
		if (isAtLeastWindowsVersion(6, 0)) //vista
		{
			// vista or above, use KnownFolder for "Saved Games" (http://msdn.microsoft.com/en-us/library/dd878326.aspx)
			try
			{
				string path = KnownFolderUtility.getKnownFolder(KnownFolderUtility.SavedGamesGuid, KnownFolderUtility.KnownFolderFlag.None);
				if (!string.IsNullOrEmpty(path))
				{
					return path;
				}
			}
			catch (Exception e)
			{
				Debug.LogError("error getting KnownFolder :\n" + e);
			}
		}

		// xp / query failed, fall back to querying for "My Documents"
		try
		{
			string myDocuments = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
			if (!string.IsNullOrEmpty(myDocuments))
			{
				return Path.Combine(myDocuments, "My Games");
			}
		}
		catch (Exception e)
		{
			Debug.LogError("error getting SpecialFolder :\n" + e);
		}

		// Null makes productFolder use Application.persistentDataPath.
		return null; // failed
	}

	public static bool isAtLeastWindowsVersion (int major, int minor)
	{
		Version osVersion = Environment.OSVersion.Version;
		// Compares the major version, then the minor: 6.1 passes for (6, 0), 5.1 fails.
		return osVersion.Major > major || (osVersion.Major == major && osVersion.Minor >= minor);
	}
}
