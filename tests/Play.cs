using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as the example does, on a fresh data folder, with the level laid out as given
public abstract class Play : IDisposable
{
	protected readonly string data = Path.Combine(Path.GetTempPath(), "cube-tests-" + Guid.NewGuid().ToString("N"));

	protected void Start(LevelLayout level = null, string serverURL = null)
	{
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

	public void Dispose()
	{
		EngineHost.Reset();
		Directory.Delete(data, true);
	}
}
