/*
 * Whole-game tests that start the real game and drive it the way a player would: pressing through
 * menus, tapping, and dragging cubes, then checking game state, the grid's visible top faces,
 * scores and move counts. Most tests use a layout with no three matching neighbours, so nothing
 * happens unless the test makes a move.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The start, a game, a roll, a match and the pause, as the player meets them
public class GameTests : Play
{
	// No three touching cubes of a colour, so nothing explodes by itself
	private static LevelLayout Checkered()
	{
		// Each row string is one row of the grid, read by Top in the same order as the expected
		// string in the tutorial test.
		return new LevelLayout().AddGrid(Vector3.zero,
			"RG__",
			"BP_Y",
			"YO_X");
	}

	[Fact]
	public void StartEndsOnTheOpenTitleWithMusic()
	{
		Start();
		Game.Wait(120);

		Assert.Equal(EGameState.Title, GameControllerScript.instance.state);
		Assert.Equal(PanelScript.EState.Open, GameControllerScript.instance.titlePanel.GetPanelState());
		AudioSource music = MusicControllerScript.instance.GetComponent<AudioSource>();
		Assert.True(music.isPlaying);
		Assert.Equal(ConfigCommonScript.instance.ingameMusic, music.clip);
	}

	[Fact]
	public void AGameFillsEveryCellShowsTheTutorialOnceAndTheActiveShopItemSkinsTheCubes()
	{
		Start(Checkered());
		Game.Wait(120);
		// The item is set active before the game starts, so the cubes built for the game use its
		// skin.
		SaveDataScript.instance.SetActiveItem("shopitem2");
		Game.Press("GameControllerScript.SetState", "Ingame");
		Game.Wait(30);
		// The first game opens paused behind the tutorial. The tap dismisses it, and after
		// restarting from the options panel it is not shown again.
		Assert.True(GameControllerScript.instance.IsTutorialDisplayed());
		Assert.True(GameControllerScript.instance.IsPaused());

		Game.Tap();
		Game.Wait(30);
		Assert.False(GameControllerScript.instance.IsTutorialDisplayed());
		// Cells are read row by row, four to a row. Each cell is a two-character code joined by
		// spaces, so this repeats the layout.
		Assert.Equal("R  G  .. .. B  P  .. Y  Y  O  .. xx", string.Join(" ", new[] { 0, 1, 2 }.SelectMany(y => new[] { 0, 1, 2, 3 }.Select(x => Top(x, y)))));

		Game.Press("OptionsPanelScript.Open");
		Game.Wait(60);
		Game.Press("OptionsPanelScript.OnRestart");
		Game.Wait(60);
		Game.Press("GameControllerScript.SetState", "Ingame");
		Game.Wait(30);
		Assert.False(GameControllerScript.instance.IsTutorialDisplayed());
		Assert.Equal(EGameState.Ingame, GameControllerScript.instance.state);
		// With the second shop item active, a red cube carries the red fruit texture among its
		// materials.
		CubeScript cube = Game.Grid(0).GetCell(0, 0).cube;
		Texture fruit = GameSceneScript.instance.fruitTextures[(int)EColour.Red].texture;
		Assert.Contains(cube.GetComponent<Renderer>().materials, m => m.mainTexture == fruit);
	}

	[Fact]
	public void ADraggedCubeRollsOneCellAndTurnsButNotIntoAnOccupiedOrMissingCell()
	{
		StartGame(Checkered());
		string before = Top(1, 0);

		Game.Roll(1, 0, "right");
		Game.Wait(60);
		Assert.Equal("..", Top(1, 0));
		// The cube at (1, 0) rolls into the empty cell to its right. Its top face changes because
		// rolling turns it.
		Assert.NotEqual(before, Top(2, 0));
		Assert.NotEqual("..", Top(2, 0));
		Assert.Equal(1, WorldScript.instance.totalNumberOfMoves);

		// None of these three rolls is allowed, so the cubes keep their tops and the move count
		// stays at the single earlier roll.
		Game.Roll(0, 0, "forward");
		Game.Roll(0, 0, "back");
		Game.Roll(3, 1, "forward");
		Game.Wait(60);
		Assert.Equal("R ", Top(0, 0));
		Assert.Equal("Y ", Top(3, 1));
		Assert.Equal(1, WorldScript.instance.totalNumberOfMoves);
	}

	[Fact]
	public void ThreeTouchingCubesOfAColourExplodeAndScore()
	{
		StartGame(new LevelLayout().AddGrid(Vector3.zero,
			"RRRG",
			"GPBY"));
		Game.Wait(120);

		// The three red cubes in the top row score 3, two of their cells are empty after the
		// explosion, and the green cube beside them is untouched.
		Assert.Equal(3, WorldScript.instance.totalScore);
		string[] row = { Top(0, 0), Top(1, 0), Top(2, 0) };
		Assert.Equal(2, row.Count(cell => cell == ".."));
		Assert.Equal("G ", Top(3, 0));
	}

	[Fact]
	public void TheOptionsPanelPausesTheGameAndBackResumesIt()
	{
		StartGame(Checkered());
		Assert.False(GameControllerScript.instance.IsPaused());

		Game.Press("OptionsPanelScript.Open");
		Game.Wait(60);
		Assert.True(GameControllerScript.instance.IsPaused());
		// While paused, a drag is ignored and the move count stays 0.
		Game.Roll(1, 0, "right");
		Assert.Equal(0, WorldScript.instance.totalNumberOfMoves);

		Game.Press("OptionsPanelScript.OnOptionsButton");
		Game.Wait(60);
		Assert.False(GameControllerScript.instance.IsPaused());
		Assert.Equal(PanelScript.EState.Closed, GameControllerScript.instance.optionsPanel.GetPanelState());
		Game.Roll(1, 0, "right");
		Assert.Equal(1, WorldScript.instance.totalNumberOfMoves);
	}
}
