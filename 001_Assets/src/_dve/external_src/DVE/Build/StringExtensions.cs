/*
 * Adds string formatting on a string and a FileInfo name with only its last extension dropped, so
 * "a.b.txt" gives "a.b".
 */
using System.IO;

public static class StringExtensions
{
	// string.Format called on the format
	public static string format( this string _format, params object[] _args )
	{
		return string.Format( _format, _args );
	}
}

public static class FileInfoExtensions
{
	public static string nameWithoutExtension( this FileInfo _this )
	{
		return Path.GetFileNameWithoutExtension( _this.Name );
	}
}
