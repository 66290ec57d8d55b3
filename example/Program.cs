/*
 * Reads paired command-line options, creates the data folder and starts the game, then reads
 * commands from standard input one line at a time and passes each to Game until "quit" or the end
 * of input. A command that throws prints its error, and the loop goes on.
 */
using System;
using System.IO;

// The start: loads the build list as Unity does, then steps frames and reads the player's commands
public static class Program
{
	public static int Main(string[] args)
	{
		string data = Path.Combine(Path.GetTempPath(), "cube-game");
		string server = null;
		// Options come as name/value pairs; a trailing name with no value is dropped, and unknown
		// names are skipped.
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			switch (args[i])
			{
				case "--data": data = args[i + 1]; break;
				case "--server": server = args[i + 1]; break;
				case "--level": Scenes.level = LevelLayout.Load(args[i + 1]); break;
			}
		}
		Directory.CreateDirectory(data);
		Game.Start(data, server, Environment.TickCount);

		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
			{
				continue;
			}
			try
			{
				switch (words[0])
				{
					case "wait": Game.Wait(int.Parse(words[1])); break;
					case "roll": Game.Roll(int.Parse(words[1]), int.Parse(words[2]), words[3], words.Length > 4 ? int.Parse(words[4]) : 0); break;
					case "tap": Game.Tap(); break;
					case "press": Game.Press(words[1], words[2..]); break;
					case "show": Console.Write(Game.Show()); break;
					case "quit": return 0;
					default: Console.WriteLine("commands: wait N, roll X Y left|right|forward|back [GRID], tap, press Type[#i].Method [args], show, quit"); break;
				}
			}
			catch (Exception e)
			{
				// A missing word, such as roll with only two numbers, lands here as an index error
				// rather than ending the loop.
				Console.WriteLine("error: " + (e.InnerException ?? e).Message);
			}
		}
		return 0;
	}
}
