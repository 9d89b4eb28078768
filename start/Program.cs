using System;
using System.IO;

// The start: builds the scene that Unity would load, then runs the input script (a file, or standard input).
public static class Program
{
	public static int Main(string[] _args)
	{
		TextReader script = _args.Length > 0 ? new StreamReader(_args[0]) : Console.In;
		Host host = new Host(Host.FindDataFolder());
		return host.Run(script, Console.Out);
	}
}
