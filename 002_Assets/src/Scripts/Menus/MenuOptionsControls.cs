/*
 * Runs the gamepad controls page. The checkbox stores disableGamepad in user settings and dims the
 * configure and reset buttons, and reset restores and saves the default profile. Configure runs a
 * coroutine that turns off menu input and the NGUI camera. It then waits on each inputConfigs
 * entry for a gamepad button or key while a highlight glides to that entry's pivot. The mappings
 * are applied and saved only after the last entry, and Escape calls endConfigure(false) instead.
 */
using System.Collections;
using UnityEngine;

public class MenuOptionsControls : BaseMonoBehaviour {
	private const float targetFramerate = 60f;

	// public prop references
	public UIButton buttonConfigure;
	public UIButton buttonReset;
	public UIPanel buttonsPanel;
	private BoxCollider[] buttonColliders;
	public UIToggle disableGamepadCheckbox;
	public UIPanel disableGamepadPanel;
	private BoxCollider[] disableGamepadColliders;
	public UICamera nguiCamera;
	public MasterColor configurePanel;
	public Transform inputHighlight;
	public InputConfig[] inputConfigs;

	// private vars
	private bool isConfiguring;
	private Vector3 inputHighlightTargetPosition;
	public float inputHighlightSmooth = 0.3f;

	[System.Serializable]
	public class InputConfig {
		public string name;
		public XboxInput input;
		public Transform pivot;
	}

	protected void Awake() {
		initControls();
	}

	protected void Start() {
		initDelegates();
	}

	/// <summary>
	/// Restores menu input and the camera if the page is disabled mid-configuration; otherwise both
	/// would stay off.
	/// </summary>
	protected void OnDisable() {
		if (isConfiguring) {
			endConfigure(false);
		}
	}
	
	protected void Update() {
		if (isConfiguring) {
			updateHighlight();
		}
	}

	private void initControls() {
		buttonColliders = buttonsPanel.getComponentsInChildren<BoxCollider>(true);
		disableGamepadColliders = disableGamepadPanel.getComponentsInChildren<BoxCollider>(true);
		
		// Assigned before Start attaches the onChange delegate, so the explicit call below is what
		// applies the saved state when the page loads.
		disableGamepadCheckbox.value = Manager.settings.data.disableGamepad;

		onDisableGamepadCheckbox();
	}

	private void initDelegates() {
		EventDelegate.Add(buttonConfigure.onClick, onConfigure);
		EventDelegate.Add(buttonReset.onClick, onReset);
		EventDelegate.Add(disableGamepadCheckbox.onChange, onDisableGamepadCheckbox);
	}

	private void onConfigure() {
		StartCoroutine(configureCoroutine());
	}

	private void onReset() {
		// reset and apply the profile, then save
		Manager.input.gamepadProfile.resetToDefaults();
		Manager.input.gamepadProfile.save();
	}

	private void onDisableGamepadCheckbox() {
		Manager.settings.data.disableGamepad = disableGamepadCheckbox.value;

		buttonsPanel.setActive(buttonColliders, !disableGamepadCheckbox.value, 0.5f);
	}

	private void startConfigure() {
		isConfiguring = true;

		// disable the menu controlls
		MenuManager.allowInput = false;
		nguiCamera.enabled = false;

		Manager.input.startGamepadConfiguration();

		buttonsPanel.setActive(disableGamepadColliders, false);
		disableGamepadPanel.setActive(disableGamepadColliders, false);

		configurePanel.color.a = 1f;
	}

	private void endConfigure(bool _success) {
		configurePanel.color.a = 0f;

		disableGamepadPanel.setActive(disableGamepadColliders, true);
		buttonsPanel.setActive(disableGamepadColliders, true);

		// endConfigure applies the changes if they were successful
		// otherwise just turns back on the old gamepad profile
		Manager.input.endGamepadConfiguration(_success);

		// re-enable the menu controls
		nguiCamera.enabled = true;
		MenuManager.allowInput = true;

		isConfiguring = false;
	}

	private IEnumerator configureCoroutine() {
		startConfigure();

		// Snaps the highlight onto the first entry so it does not glide in from wherever it last
		// stopped.
		inputHighlight.position = inputHighlightTargetPosition = inputConfigs[0].pivot.position;

		GamepadMappings mappings = new GamepadMappings();

		for (int i = 0; i < inputConfigs.Length; ++i) {
			InputConfig config = inputConfigs[i];
			inputHighlightTargetPosition = config.pivot.position;

			// Stays 0 when Space skips an entry, so a skipped entry is mapped to KeyCode 0.
			KeyCode input = 0;
			while (true) {
				// Gamepad input takes priority; the keyboard is checked only when no gamepad
				// button came in.
				KeyCode received = Manager.gamepad.anyGamepadInput();
				if (received == 0) {
					received = InputUtility.anyKey();
				}

				yield return null;

				if (received == KeyCode.Space) {
					// next one
					break;
				}
				if (received == KeyCode.Escape) {
					// cancel
					Debug.Log("cancel configuration");
					endConfigure(false);
					yield break;
				}

				// Mouse buttons are ignored so a click cannot be bound; with no input the loop
				// keeps waiting frame by frame.
				if (received != 0 &&
					received != KeyCode.Mouse0 &&
					received != KeyCode.Mouse1 &&
					received != KeyCode.Mouse2) {
					// we took an input
					input = received;
					break;
				}
			}

			DebugExt.Log("{0} --> {1}", config.name, (XboxInput) input);
			mappings.setInput(config.input, input);
		}

		// apply the new profile
		Manager.input.gamepadProfile.apply(mappings);

		// save to disk
		Manager.input.gamepadProfile.save();

		endConfigure(true);
	}

	private void updateHighlight() {
		// Each frame closes inputHighlightSmooth of the remaining gap, scaled by frame time
		// against 60 fps. With 0.3 it closes 30% per frame at 60 fps and 60% per frame at 30 fps.
		inputHighlight.position += (inputHighlightTargetPosition - inputHighlight.position) * inputHighlightSmooth * (Time.deltaTime * targetFramerate);
	}
}
