using Boomlagoon.Json;
using System;
using UnityEngine;

public class QualitySettingsManager : BaseMonoBehaviour {
	private const string customLevelName = "Custom";

	// public prop references
	public QualityLevel[] qualityLevels;
	public int defaultLevel;

	// properties
	public int customQualityIndex { get; private set; }
	public int currentLevel { get; private set; }

	protected void Awake() {
		// Only the first instance registers; later copies destroy themselves before loading
		// anything.
		if (Manager.quality) {
			Destroy(gameObject);
			return;
		}
		Manager.quality = this;

		// The last entry of qualityLevels is reserved for the custom level.
		customQualityIndex = qualityLevels.Length - 1;
		
		// set the quality level
		load();
	}
	
	public void applyAndSave(QualityLevel _customLevel) {
		// save and apply the custom level
		apply(_customLevel);
		
		// The name marks the saved level as custom, so load applies its fields instead of looking
		// up a preset.
		_customLevel.name = customLevelName;
		save(_customLevel);
	}

	/// <summary>
	/// _iLevel indexes both qualityLevels and Unity's quality levels, so the two lists must line
	/// up.
	/// </summary>
	public void applyAndSave(int _iLevel) {
		apply(_iLevel);

		save(qualityLevels[_iLevel]);
	}

	private static void apply(int _iLevel) {
		DebugExt.Log("apply quality level '{0}'", _iLevel);
		QualitySettings.SetQualityLevel(_iLevel);
	}

	private static void apply(QualityLevel _customLevel) {
		Debug.Log("apply custom quality:\n" + _customLevel.toJson().ToString(true));

		// affects vsync
		QualitySettings.vSyncCount = _customLevel.vSync ? 1 : 0;
		
		// doesn't apply to fonts, but applies everything else
		QualitySettings.masterTextureLimit = (int) _customLevel.textureQuality;

		QualitySettings.antiAliasing = (int) _customLevel.antialiasing;

		QualitySettings.anisotropicFiltering = _customLevel.anisotropicFiltering ? AnisotropicFiltering.ForceEnable : AnisotropicFiltering.Disable;
	}

	private void load() {
		// read the initial level
		QualityLevel readLevel = Manager.settings.data.graphics;

		// find the level across the existing settings
		currentLevel = Array.FindIndex(qualityLevels, l => l.name == readLevel.name);
		// A missing or renamed saved level falls back to the default preset.
		if (currentLevel == -1) {
			// unknown level
			currentLevel = defaultLevel;
			readLevel = qualityLevels[defaultLevel];
		}

		// override with safe mode
		if (CommandLineArguments.isSafeMode) {
			// Safe mode uses quality level 0 and a windowed resolution, ignoring the saved level.
			QualitySettings.SetQualityLevel(0);
			Screen.SetResolution(CommandLineArguments.safeModeWidth, CommandLineArguments.safeModeHeight, false);
		}
		else {
			if (readLevel.name == customLevelName) {
				// this is the custom level, overwrite the defaults and load it
				apply(readLevel);

				// we're using the custom level anyway, so just override any existing definition directly here
				qualityLevels[customQualityIndex] = readLevel;
			}
			else {
				// use a predefined level
				apply(currentLevel);
			}
		}
	}

	/// <summary>
	/// Writes the settings at once rather than waiting for application quit.
	/// </summary>
	private void save(QualityLevel _qualityLevel) {
		// update user settings
		Manager.settings.data.graphics = _qualityLevel;
		Manager.settings.save();
	}
}
