using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

// The start: builds the scene that Unity would load, then runs the input script.
// Usage: Start [script-file|-] [game arguments...]; without a file the script is read from standard input.
public static class Program
{
	public static int Main(string[] _args)
	{
		TextReader reader = _args.Length > 0 && _args[0] != "-" ? new StreamReader(_args[0]) : Console.In;
		string script = reader.ReadToEnd();

		// the game reads its arguments from the command line: a script's "args" line starts the player with them
		List<string> wanted = ScriptArguments(script);
		List<string> given = new List<string>(_args.Length > 1 ? _args[1..] : new string[0]);
		if (wanted.Count > 0 && string.Join(" ", wanted) != string.Join(" ", given))
			return Relaunch(script, wanted);

		Host host = new Host(Host.FindDataFolder());
		return host.Run(new StringReader(script), Console.Out);
	}

	private static List<string> ScriptArguments(string _script)
	{
		List<string> result = new List<string>();
		foreach (string line in _script.Split('\n'))
		{
			string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length > 0 && words[0] == "args")
				result.AddRange(words[1..]);
		}
		return result;
	}

	private static int Relaunch(string _script, List<string> _arguments)
	{
		ProcessStartInfo info = new ProcessStartInfo(Environment.ProcessPath) { RedirectStandardInput = true, UseShellExecute = false };
		if (!Environment.ProcessPath.EndsWith("Start") && !Environment.ProcessPath.EndsWith("Start.exe"))
			info.ArgumentList.Add(typeof(Program).Assembly.Location);
		info.ArgumentList.Add("-");
		foreach (string argument in _arguments)
			info.ArgumentList.Add(argument);
		using (Process process = Process.Start(info))
		{
			process.StandardInput.Write(_script);
			process.StandardInput.Close();
			process.WaitForExit();
			return process.ExitCode;
		}
	}
}
