using System;
using System.Diagnostics;
using System.IO;

// Runs the start program on a script, in a process of its own with a save folder of its own, as a player would.
public class Game : IDisposable
{
	/// <summary>
	/// A fresh folder per Game: runs of one Game share their save, while separate Games never see
	/// each other's.
	/// </summary>
	public readonly string saveFolder = Path.Combine(Path.GetTempPath(), "btm-test-" + Guid.NewGuid().ToString("N"));

	public string Run(string _script)
	{
		string start = Path.Combine(AppContext.BaseDirectory, "Start.dll");
		ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
		info.ArgumentList.Add(start);
		info.Environment["BTM_SAVE_DIR"] = saveFolder;
		using (Process process = Process.Start(info))
		{
			// One command per line. Closing the input marks the end of the script.
			process.StandardInput.Write(_script.Replace("; ", "\n"));
			process.StandardInput.Close();
			// Output is read before waiting, so a full output pipe cannot block the child while
			// the test waits for it to exit.
			string output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			return output;
		}
	}

	public void Dispose()
	{
		if (Directory.Exists(saveFolder))
			Directory.Delete(saveFolder, true);
	}
}
