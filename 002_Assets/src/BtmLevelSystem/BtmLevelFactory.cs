/*
 * Turns level JSON into a Level data object and feeds it to a BtmLevel. Every source, whether a
 * packaged TextAsset, a community FileInfo or a raw string, ends in readLevel(string), which
 * parses with JsonObject.Parse and fills a new Level through fromJson. The try and is variants
 * catch every exception and report only success or failure. LoadLevel records the source on the
 * BtmLevel, then loadLevelInternal parses, calls BtmLevel.Load and logs the time taken together
 * with a running average kept in static counters.
 */
using UnityEngine;
using System;
using System.IO;
using Factory.Data;
using Boomlagoon.Json;

/*********************************************************************************/
/// <summary>
/// 
/// class BtmLevelFactory
/// 
/// This class reads JSON files to fill a level. It is the only class able to 
/// directly access a level.
/// 
/// 
/// </summary>
public class BtmLevelFactory
{
	/// <summary>
	/// Shared by all loads through this class and never reset here; used only for the average in
	/// the load log.
	/// </summary>
	private static int totalLoadCount = 0;
	private static TimeSpan totalLoadTime;

    /*********************************************************************************/
    public static Level readLevel(BtmLevel _level)
	{
		// Unity's object-to-bool conversion is false for null or destroyed assets, so the package
		// file is preferred and the community file is used otherwise.
		if (_level.packageFile)
		{
			return readLevel(_level.packageFile);
		}
		else
		{
			return readLevel(_level.communityFile);
		}
	}

    /*********************************************************************************/
    public static Level readLevel(TextAsset _file)
	{
		return readLevel(_file.text);
	}

    /*********************************************************************************/
    public static Level readLevel(FileInfo _file)
	{
		string serializedData = File.ReadAllText(_file.FullName);
		return readLevel(serializedData);
	}

    /*********************************************************************************/
    public static Level readLevel(string _serializedData)
	{
		// Parse errors surface as exceptions from here; the try and is wrappers depend on that.
		JsonObject json = JsonObject.Parse(_serializedData);
		Level level = new Level();
		level.fromJson(json);
		return level;
	}

    /*********************************************************************************/
    public static bool tryReadLevel(TextAsset _file, out Level _level)
	{
		try
		{
			_level = readLevel(_file);
			return true;
		}
		catch (Exception)
		{
			_level = null;
			return false;
		}
	}

    /*********************************************************************************/
    public static bool tryReadLevel(FileInfo _file, out Level _level)
	{
		try
		{
			_level = readLevel(_file);
			return true;
		}
		catch (Exception)
		{
			_level = null;
			return false;
		}
	}

    /*********************************************************************************/
    public static bool isLevel(TextAsset _file)
	{
		try
		{
			// Validates by building the full Level and discarding it, so the check costs as much
			// as a real read.
			readLevel(_file);
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

    /*********************************************************************************/
    public static bool isLevel(FileInfo _file)
	{
		try
		{
			readLevel(_file);
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

    /*********************************************************************************/
    public static string readLevelTitle(TextAsset _file)
	{
		return readLevelTitle(_file.text);
	}

    /*********************************************************************************/
    public static string readLevelTitle(FileInfo _file)
	{
		string serializedData = File.ReadAllText(_file.FullName);
		return readLevelTitle(serializedData);
	}

    /*********************************************************************************/
    public static string readLevelTitle(string _serializedData)
	{
		// Parses the whole JSON but reads only the title key and builds no Level; returns null
		// when the key is missing.
		JsonObject json = JsonObject.Parse(_serializedData);
		JsonValue titleValue;
		if (json.TryGetValue("title", out titleValue))
		{
			return (string)titleValue;
		}
		return null;
	}

    /*********************************************************************************/
    static public void LoadLevel(BtmLevel _level, TextAsset _packageFile, FileInfo _communityFile)
	{
		if (_packageFile)
		{
			LoadLevel(_level, _packageFile);
		}
		else
		{
			LoadLevel(_level, _communityFile);
		}
	}

    /*********************************************************************************/
    public static void LoadLevel(BtmLevel _level, TextAsset _file)
	{
		// This overload does not catch, so read and parse failures reach the caller.
		_level.packageFile = _file;
		loadLevelInternal(_level, _file.text, _file.name, _file);
	}

    /*********************************************************************************/
    public static void LoadLevel(BtmLevel _level, FileInfo _file)
	{
		// Read or parse failures are logged and swallowed; communityFile is already set on the
		// level when that happens.
		try
		{
			_level.communityFile = _file;
			string serializedData = File.ReadAllText(_file.FullName);
			loadLevelInternal(_level, serializedData, _file.FullName, null);
		}
		catch (Exception _e)
		{
			Debug.LogError(("Fail loading level " + _file.FullName));
			Debug.LogError(("Error details: " + _e.Message));
		}
	}

    /*********************************************************************************/
    private static void loadLevelInternal(BtmLevel _level, string _serializedData, string _debugName, UnityEngine.Object _debugContext)
	{
		DateTime startLoadTime = DateTime.Now;

		Debug.Log("Loading level '{0}'".format(_debugName), _debugContext);

		// Read the data
		Level data = readLevel(_serializedData);

		// Load the data
		_level.Load(data);

		// Stats
		TimeSpan loadTimeSpan = DateTime.Now - startLoadTime;
		totalLoadCount++;
		totalLoadTime += loadTimeSpan;

		// Example: loads of 0.2 s and 0.4 s give a total of 0.6 s over 2 loads and an average of
		// 0.3 s.
		long averageLoadTimeTicks = totalLoadTime.Ticks / totalLoadCount;

		// Durations are wrapped in DateTime only so ss.fff can format them as seconds and
		// milliseconds.
		string log = "Level '{0}' loaded in {1:ss.fff} s (avg : {2:ss.fff} s)".format(_debugName, new DateTime(loadTimeSpan.Ticks), new DateTime(averageLoadTimeTicks));
		Debug.Log(log, _debugContext);
	}

} // END of BtmLevelFactory
