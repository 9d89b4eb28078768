using System.IO;

public static class PathExtensions
{
	// creates the folder that holds the file at _filePath
	public static void createDirectory(this string _filePath)
	{
		string folder = Path.GetDirectoryName(_filePath);
		if (!string.IsNullOrEmpty(folder))
		{
			Directory.CreateDirectory(folder);
		}
	}
}
