/*
 * Graphics quality page that mirrors the quality manager's levels. Moving the slider selects a
 * level and fills the vsync, texture, antialiasing and anisotropy controls from it. Those controls
 * take clicks only when the last, custom slot is selected. Apply either builds a new custom
 * QualityLevel from the controls or reapplies the chosen preset, and the manager then saves it.
 */
using System;
using UnityEngine;

public class MenuOptionsGraphicsQuality : BaseMonoBehaviour {
	// public prop references
	public UISlider qualitySlider;
	public UILabel qualityLabel;
	public UIToggle vsyncCheckbox;
	public UISlider textureQualitySlider;
	public UILabel textureQualityLabel;
	public UIPopupList antialiasingPopup;
	public UIToggle anisoCheckbox;
	public UIButton applyButton;
	public UIPanel customPanel;
	private BoxCollider[] customColliders;

	// private vars
	private QualityLevel[] qualityLevels;
	private int customQualityIndex;

	protected void Awake() {
		initControls();
	}

	protected void Start() {
		initDelegates();
	}

	private void initControls() {
		// Shares the manager's array instead of copying it.
		qualityLevels = Manager.quality.qualityLevels;
		
		customQualityIndex = Manager.quality.customQualityIndex;
		
		// One slider step per level, so the slider's valueIndex indexes qualityLevels directly.
		qualitySlider.numberOfSteps = qualityLevels.Length;

		textureQualitySlider.numberOfSteps = Quality.TextureQualityValues.Length;

		customColliders = customPanel.getComponentsInChildren<BoxCollider>(true);

		
		// set default values
		qualitySlider.valueIndex(Manager.quality.currentLevel);
		
		onSliderChange();
	}

	private void initDelegates() {
		EventDelegate.Add(qualitySlider.onChange, onSliderChange);
		EventDelegate.Add(textureQualitySlider.onChange, updateTextureQualityLabel);
		EventDelegate.Add(antialiasingPopup.onChange, updateAntialiasingLabel);
		EventDelegate.Add(applyButton.onClick, onApplySettings);
	}

	private void onSliderChange() {
		int iLevel = qualitySlider.valueIndex();
		bool isCustom = iLevel == customQualityIndex;

		customPanel.setActive(customColliders, isCustom, 0.5f);

		QualityLevel level = qualityLevels[iLevel];
		vsyncCheckbox.value = level.vSync;
		// Converts the enum to its position in the parallel arrays, so QuarterRes (2) sits at
		// index 0 and shows as Low.
		textureQualitySlider.valueIndex(Quality.TextureQualityValues.IndexOf((int) level.textureQuality));
		antialiasingPopup.valueIndex(Quality.AntialiasingValues.IndexOf((int) level.antialiasing));
		anisoCheckbox.value = level.anisotropicFiltering;

		qualityLabel.text = qualityLevels[iLevel].name;

		updateTextureQualityLabel();
		updateAntialiasingLabel();
	}

	private void updateAntialiasingLabel() {
	}

	private void updateTextureQualityLabel() {
		textureQualityLabel.text = Quality.TextureQualityNames[textureQualitySlider.valueIndex()];
	}

	private void onApplySettings() {
		int iLevel = qualitySlider.valueIndex();
		
		if (iLevel == customQualityIndex) {
			// build a custom level
			QualityLevel level = new QualityLevel();
			level.vSync = vsyncCheckbox.value;
			// Slider index maps back through the values array, so index 2 gives 0, which is
			// FullRes.
			level.textureQuality = (Quality.TextureQuality) Quality.TextureQualityValues[textureQualitySlider.valueIndex()];
			level.antialiasing = (Quality.Antialiasing) Quality.AntialiasingValues[antialiasingPopup.valueIndex()];
			level.anisotropicFiltering = anisoCheckbox.value;
			
			Manager.quality.applyAndSave(level);
		}
		else {
			// apply the selected setting
			Manager.quality.applyAndSave(iLevel);
		}
	}
}
