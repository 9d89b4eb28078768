/*
 * Keeps one settings manager: the first instance registers in Manager.settings and any later one
 * destroys its own object. Awake loads UserSettings from a JSON string kept in PlayerPrefs, and
 * keeps fresh defaults when nothing is stored or parsing throws. save writes the JSON back and
 * also runs on application quit, while clear resets the data and deletes the stored key.
 */
using Boomlagoon.Json;
using System;
using UnityEngine;

public class UserSettingsManager : BaseMonoBehaviour {
	private const string kSaveFileName = "userSettings.dat";

	private UserSettings _data = null;
	public UserSettings data {
		get { return _data; }
		private set { _data = value; }
	}

	protected void Awake() {
		if (Manager.settings) {
			Destroy(gameObject);
			return;
		}
		Manager.settings = this;

		// set defaults
		load();
	}

	protected void OnApplicationQuit() {
		save();
	}

	private void load() {
		data = new UserSettings();

		string save = readSave();
		// PlayerPrefs returns an empty string when the key is absent, so a first run keeps the
		// defaults created above.
		if (string.IsNullOrEmpty(save)) {
			return;
		}

		try {
			JsonObject savedData = JsonObject.Parse(save);
			
			// parse
			data.fromJson(savedData);
		}
		catch (Exception e) {
			Debug.LogException(e);
			
			// total failure, don't even go back and check each individual
			data = new UserSettings();
		}
	}

	public void save() {
		// strip save data
		JsonObject savedData = data.toJson();

		string save = savedData.ToString(true);
		writeSave(save);
	}

	public void clear() {
		
		// clear the data
		data = new UserSettings();
		
		clearSave();
	}

	private static string readSave() {
		return PlayerPrefs.GetString(kSaveFileName);
	}

	private static void writeSave(string _content) {
		PlayerPrefs.SetString(kSaveFileName, _content);
	}

	private static void clearSave() {
		
		PlayerPrefs.DeleteKey(kSaveFileName);
	}
}
