// The start program: `dotnet run --project host [--data <dir>]` boots the game to its title screen through the engine
// stand-in, printing the game's log, and exits 0 once the title screen is up (1 if it never comes up or the game threw).
using System;
using UnityEngine;

static class Program
{
	const int c_maxFrames = 600;

	static int Main(string[] _args)
	{
		string dataPath = Environment.GetEnvironmentVariable("GRAPPLERACER_DATA");
		for (int ii = 0; ii < _args.Length; ++ii)
		{
			if (_args[ii] == "--data" && ii + 1 < _args.Length)
				dataPath = _args[++ii];
			else
			{
				Console.Error.WriteLine("usage: dotnet run --project host [--data <dir>]");
				return 2;
			}
		}
		if (!string.IsNullOrEmpty(dataPath))
			Engine.PersistentDataPath = System.IO.Path.GetFullPath(dataPath);
		Console.WriteLine("[host] persistentDataPath: " + Application.persistentDataPath);

		Boot.Start();
		string level = Application.loadedLevelName;
		bool up = Engine.RunUntil(delegate
		{
			if (Application.loadedLevelName != level)
			{
				level = Application.loadedLevelName;
				Console.WriteLine("[host] level loaded: " + level);
			}
			return Boot.IsTitleScreenUp() || Engine.Exceptions.Count > 0;
		}, c_maxFrames);
		if (Engine.Exceptions.Count > 0)
		{
			Console.Error.WriteLine(string.Format("[host] the game threw {0} exception(s) while booting.", Engine.Exceptions.Count));
			return 1;
		}
		if (!up)
		{
			Console.Error.WriteLine(string.Format("[host] the title screen did not come up within {0} frames (loaded level: '{1}').", c_maxFrames, Application.loadedLevelName));
			return 1;
		}
		Console.WriteLine(string.Format("[host] title screen up after {0} frames ({1:0.00} s of game time).", Time.frameCount, Time.time));
		return 0;
	}
}
