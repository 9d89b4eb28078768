/*
 * Reads the process command line once, in the static constructor, into read-only settings: a
 * safe-mode switch, forced screen width and height, a clear-achievements switch and an unlock-all
 * profile index. Flags are matched as whole arguments, ignoring case, and a flag's value is taken
 * from the argument right after it.
 */
using UnityEngine;
using System;

public static class CommandLineArguments {
	public static readonly string[] arguments;
	public static readonly bool isSafeMode;
	public static readonly int safeModeWidth = -1;
	public static readonly int safeModeHeight = -1;
	public static readonly bool clearAchievements;
	public static readonly int unlockAllDebugProfileIndex = -1;

	static CommandLineArguments() {
		arguments = System.Environment.GetCommandLineArgs();
		// Only the program path is present, so the early return leaves the field initializers in
		// place: width, height and unlock index stay -1 and both switches stay false.
		if (arguments.Length <= 1) return;

		DebugExt.Log("found {0} arguments:\n\t{1}", arguments.Length, string.Join("\n\t", arguments));

		isSafeMode = arguments.Exists(arg => string.Equals(arg, "-safe", StringComparison.OrdinalIgnoreCase) || string.Equals(arg, "-safemode", StringComparison.OrdinalIgnoreCase));
		Debug.Log("safe mode: " + isSafeMode);

		// "-screen-width 1280" yields 1280 and true; with the flag absent, the width becomes 1024
		// and nothing is logged.
		if (getArgumentValue("-screen-width", out safeModeWidth, 1024)) {
			Debug.Log("force width to " + safeModeWidth);
		}
		if (getArgumentValue("-screen-height", out safeModeHeight, 768)) {
			Debug.Log("force height to " + safeModeHeight);
		}

		clearAchievements = arguments.Exists(arg => string.Equals(arg, "-clear-achievements", StringComparison.OrdinalIgnoreCase));
		if (clearAchievements) {
			Debug.Log("clearAchievements: " + clearAchievements);
		}

		int unlockAllIndex = arguments.FindIndex(arg => string.Equals(arg, "-unlock-all", StringComparison.OrdinalIgnoreCase));
		if (unlockAllIndex != -1) {
			// "-unlock-all 5" clamps to 2, and "-unlock-all 1" gives 1; a bare "-unlock-all" or a
			// non-numeric next argument falls back to profile 0.
			if (unlockAllIndex < arguments.Length - 1 && int.TryParse(arguments[unlockAllIndex + 1], out unlockAllDebugProfileIndex)) {
				unlockAllDebugProfileIndex = Mathf.Clamp(unlockAllDebugProfileIndex, 0, 2);
			}
			else {
				unlockAllDebugProfileIndex = 0;
			}
			Debug.Log("unlockAllDebug: " + unlockAllDebugProfileIndex);
		}
		else {
			unlockAllDebugProfileIndex = -1;
		}
	}

	/// <summary>
	/// The default is used only when the flag is missing or is the last argument; otherwise the
	/// result and the out value come from int.TryParse on the following argument.
	/// </summary>
	public static bool getArgumentValue(string _argumentName, out int _value, int _defaultValue) {
		int argIndex = arguments.FindIndex(arg => string.Equals(arg, _argumentName, StringComparison.OrdinalIgnoreCase));
		if (argIndex != -1 && argIndex < arguments.Length - 1) {
			return int.TryParse(arguments[argIndex + 1], out _value);
		}
		_value = _defaultValue;
		return false;
	}
}
