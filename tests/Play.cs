using System;
using System.IO;
using Prime31;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as the example does, on a fresh data folder, with the level laid out as given
public abstract class Play : IDisposable
{
	/// <summary>
	/// Each test instance gets its own folder, so no save, prefs or cached config from another test
	/// is read.
	/// </summary>
	protected readonly string data = Path.Combine(Path.GetTempPath(), "cube-tests-" + Guid.NewGuid().ToString("N"));

	protected Play()
	{
		// Account state lives outside the data folder and can survive a test that failed before
		// Dispose, so it is cleared before the game starts too.
		ForgetAccount();
	}

	// Without a config server of its own a test points the game at an address on this machine that nothing serves
	protected const string noServer = "http://127.0.0.1:9/";

	protected void Start(LevelLayout level = null, string serverURL = noServer)
	{
		// The folder must exist before the game writes to it; tests that seed a cache file have
		// created it already, which CreateDirectory tolerates.
		Directory.CreateDirectory(data);
		Scenes.level = level ?? LevelLayout.Default();
		Game.Start(data, serverURL, 7);
	}

	// From the title into a game, the tutorial tapped away
	protected void StartGame(LevelLayout level = null)
	{
		Start(level);
		Game.Wait(120);
		Game.Press("GameControllerScript.SetState", "Ingame");
		Game.Wait(30);
		Game.Tap();
		Game.Wait(30);
	}

	protected static string Top(int x, int y, int grid = 0)
	{
		return Game.Cell(Game.Grid(grid), x, y);
	}

	// What the engine and the stand-ins print (sounds, analytics, ads, Google Play) while the action runs
	protected static string Printed(Action action)
	{
		TextWriter console = Console.Out;
		StringWriter printed = new StringWriter();
		Console.SetOut(printed);
		try
		{
			action();
		}
		finally
		{
			// Restored in finally, so a failing assertion inside the action still leaves the
			// console as it was.
			Console.SetOut(console);
		}
		return printed.ToString();
	}

	// The account, its cloud save and its purchases are the device's, not the game's: each test starts without them
	protected static void ForgetAccount()
	{
		PlayGameServices.signOut();
		PlayGameServices.deleteSnapshot("cloudsyncdata");
		GoogleIAB.MarkPaidForTest("com.examplestudio.cubes.noads", false);
	}

	public void Dispose()
	{
		// Account first, then the engine, and the folder last, once nothing running writes to it.
		ForgetAccount();
		EngineHost.Reset();
		Directory.Delete(data, true);
	}
}
