/*
 * Resolution options page. Awake tags each entry of Screen.resolutions with an aspect-ratio
 * category and fills the ratio popup with All plus each category present. It then picks the
 * current window's ratio, falling back to the display's mode and then All. Finally it lists the
 * matching sizes, selecting the current size or else the first. Choosing a ratio refilters the
 * list. The selected size and the fullscreen flag go to Screen.SetResolution from the apply
 * button, and also on every change when autoApplyOnSelection is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MenuOptionsGraphicsResolution : BaseMonoBehaviour {
	/// <summary>
	/// Declaration order must match screenRatioNames, since values are cast to and from indices
	/// into that array.
	/// </summary>
	private enum ScreenRatio {
		All,
		Classic_43,
		Classic_54,
		Wide_169,
		Wide_1610,
		Other
	}

	private readonly string[] screenRatioNames = { "All", "4:3", "5:4", "16:9", "16:10", "Other" };

	private class ScreenResolution {
		/// <summary>
		/// Each constant is width divided by height, so 16 / 9 gives 1.7777778.
		/// </summary>
		private const float ratio43 = 1.3333334f;
		private const float ratio54 = 1.25f;
		private const float ratio169 = 1.7777778f;
		private const float ratio1610 = 1.6f;
		private const float ratioEpsilon = 0.01f;

		public readonly int width;
		public readonly int height;
		public readonly ScreenRatio ratio;

		public ScreenResolution(Resolution _resolution)
			: this(_resolution.width, _resolution.height) {
		}
		
		public ScreenResolution(int _width, int _height) {
			width = _width;
			height = _height;
			ratio = getScreenRatio(_width, _height);
		}
		
		public static ScreenRatio getScreenRatio(int _width, int _height) {
			// The checks run in order and the first match wins, so 1920x1080 gives 1.7777778,
			// equal to ratio169, and is Wide_169, while anything unmatched is Other.
			float r = (float) _width / _height;
			if (r.approx(ratio43, ratioEpsilon)) {
				return ScreenRatio.Classic_43;
			}
			if (r.approx(ratio54, ratioEpsilon)) {
				return ScreenRatio.Classic_54;
			}
			if (r.approx(ratio169, ratioEpsilon)) {
				return ScreenRatio.Wide_169;
			}
			if (r.approx(ratio1610, ratioEpsilon)) {
				return ScreenRatio.Wide_1610;
			}
			return ScreenRatio.Other;
		}
	}

	// public prop references
	public UIPopupList ratioPopup;
	public UIPopupList resolutionPopup;
	public UIToggle fullscreen;
	public UIButton applyButton;
	public bool autoApplyOnSelection = false;

	// private vars
	private List<ScreenResolution> allResolutions;
	private List<ScreenResolution> resolutions;
	private List<string> resolutionNames;

	protected void Awake() {
		initControls();
	}

	protected void Start() {
		initDelegates();
	}

	private void initControls() {
		// convert resolutions to our class
		allResolutions = Screen.resolutions.ConvertAll(r => new ScreenResolution(r)).ToList();

		// determine which ratios we have
		List<ScreenRatio> existingRatios = new List<ScreenRatio>();
		// All always comes first, and the categories follow in enum order, each added only if some
		// resolution has it.
		existingRatios.Add(ScreenRatio.All);
		if (allResolutions.Exists(r => r.ratio == ScreenRatio.Classic_43)) {
			existingRatios.Add(ScreenRatio.Classic_43);
		}
		if (allResolutions.Exists(r => r.ratio == ScreenRatio.Classic_54)) {
			existingRatios.Add(ScreenRatio.Classic_54);
		}
		if (allResolutions.Exists(r => r.ratio == ScreenRatio.Wide_169)) {
			existingRatios.Add(ScreenRatio.Wide_169);
		}
		if (allResolutions.Exists(r => r.ratio == ScreenRatio.Wide_1610)) {
			existingRatios.Add(ScreenRatio.Wide_1610);
		}
		if (allResolutions.Exists(r => r.ratio == ScreenRatio.Other)) {
			existingRatios.Add(ScreenRatio.Other);
		}

		// see if our current ratio is available, fall back to Screen.currentResolution and then All
		ScreenRatio currentRatio = ScreenResolution.getScreenRatio(Screen.width, Screen.height);
		if (!existingRatios.Contains(currentRatio)) {
			currentRatio = ScreenResolution.getScreenRatio(Screen.currentResolution.width, Screen.currentResolution.height);
			if (!existingRatios.Contains(currentRatio)) {
				currentRatio = ScreenRatio.All;
			}
		}

		// populate the ratio popup
		ratioPopup.items = existingRatios.ConvertAll(r => screenRatioNames[(int) r]);
		// currentRatio is always in existingRatios here, since All is always added, so this value
		// is one of the popup's items.
		ratioPopup.value = screenRatioNames[(int) currentRatio];

		// populate the resolution popup
		populateResolutionPopup(currentRatio);

		// set the fullscreen checkbox
		fullscreen.value = Screen.fullScreen;
	}

	private void initDelegates() {
		// ratio popup always updates the resolution popup
		EventDelegate.Add(ratioPopup.onChange, onRatioSelected);

		if (autoApplyOnSelection) {
			// when changing resolution, it will resize the window immediately - no need to ever have to press apply
			EventDelegate.Add(resolutionPopup.onChange, onResolutionSelected);
			EventDelegate.Add(fullscreen.onChange, onFullscreenChanged);
		}

		// but only when they hit apply will it change the window
		if (applyButton) {
			EventDelegate.Add(applyButton.onClick, onApplyResolution);
		}
	}

	private void onRatioSelected() {
		// Maps the display name back to the enum through screenRatioNames, so "16:10" at index 4
		// gives Wide_1610.
		int iRatio = System.Array.IndexOf(screenRatioNames, ratioPopup.value);
		populateResolutionPopup((ScreenRatio) iRatio);
	}

	private void onFullscreenChanged() {
		applyResolution();
	}

	private void onResolutionSelected() {
		applyResolution();
	}

	private void onApplyResolution() {
		applyResolution();
	}

	private void populateResolutionPopup(ScreenRatio _ratio) {
		// filter by screen ratio
		resolutions = _ratio == ScreenRatio.All ? allResolutions : allResolutions.FindAll(r => r.ratio == _ratio);

		// find the current screen dimensions
		int iCurrentResolution = resolutions.FindIndex(r => r.width == Screen.width && r.height == Screen.height);

		resolutionNames = resolutions.ConvertAll(r => "{0} x {1}".format(r.width, r.height));

		resolutionPopup.items = resolutionNames;
		resolutionPopup.value = iCurrentResolution != -1 ? resolutionNames[iCurrentResolution] : resolutionNames[0];
	}

	private void applyResolution() {
		// resolutionNames is built from resolutions in the same order, so a name's index picks its
		// entry. Sizes listed more than once give equal names, and IndexOf returns the first of
		// them.
		int iResolution = resolutionNames.IndexOf(resolutionPopup.value);
		if (iResolution == -1) {
			return;
		}
			
		ScreenResolution resolution = resolutions[iResolution];

		Screen.SetResolution(resolution.width, resolution.height, fullscreen.value);
	}
}
