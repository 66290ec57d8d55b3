/*
 * Plays small levels laid out as text rows and checks cells, scores, moves and the game state
 * after rolls and waits. Level lays a single grid at the origin, AddGrid on its result adds more
 * grids, and most tests then play through Play's StartGame so the game is already under way. Top
 * reads a cell as two characters: the shown colour and then the special or cell mark. Empty cells
 * read ".." and empty ice reads "~~". Count counts regular-expression matches in printed output,
 * so any pattern passed to it is a regex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Specials, cell behaviours, connected grids, the level end and tokens, as the player meets them.
// A cube laid out showing a colour shows after one roll: R back→B, Y left→R, G right→P, P right→G
public class RulesTests : Play
{
	private static LevelLayout Level(params string[] rows)
	{
		return new LevelLayout().AddGrid(Vector3.zero, rows);
	}

	private static int Count(string text, string pattern)
	{
		return Regex.Matches(text, pattern).Count;
	}

	// The cube on x, y rolls back and completes the match: four in a line leave a stripe, five a colour special,
	// a T a bomb (where the last cube moved), an L a bulldozer at its corner
	[Theory]
	[InlineData(3, 1, 3, 0, 's', "GBB_B", "___R_")]
	[InlineData(2, 1, 2, 0, 'c', "BB_BB", "__R__", "G___O")]
	[InlineData(1, 2, 1, 1, 'm', "_B_", "B_B", "_R_", "G_O")]
	[InlineData(1, 1, 2, 0, 'd', "B_B", "_RB", "G_O")]
	public void EachMatchShapeLeavesItsSpecial(int x, int y, int specialX, int specialY, char special, params string[] rows)
	{
		// Rolling back turns R into B and completes each shape. The 60-step wait lets the match
		// clear.
		StartGame(Level(rows));
		Game.Roll(x, y, "back");
		Game.Wait(60);

		Assert.Equal(special, Top(specialX, specialY)[1]);
		// One point per matched cube: every B in the rows plus the rolled cube. For example,
		// "GBB_B" holds 3 Bs, giving 3 + 1 = 4.
		Assert.Equal(rows.Sum(row => row.Count(c => c == 'B')) + 1, WorldScript.instance.totalScore);
	}

	[Fact]
	public void AMatchedStripeClearsItsWholeLine()
	{
		StartGame(Level(
			"GBB_BY",
			"___RY_",
			"___O__"));
		// This first match makes the stripe at 3,0, as in the theory's first case.
		Game.Roll(3, 1, "back");
		Game.Wait(60);
		Assert.Equal("Rs", Top(3, 0));

		// Two more rolls each turn a Y into R, completing a match that includes the stripe. The
		// stripe then clears column 3, removing the O at 3,2 that no match touched, while the G at
		// 0,0, off that line, stays.
		Game.Roll(4, 1, "left");
		Game.Roll(5, 0, "left");
		Game.Wait(120);
		Assert.Equal("G ", Top(0, 0));
		Assert.NotEqual("O ", Top(3, 2));
		Assert.Equal(4 + 3 + 1, WorldScript.instance.totalScore);
		// Its explosions have played, so the next clear over the line plays them again
		Assert.DoesNotContain(Enumerable.Range(0, 3), y => Game.Grid(0).GetCell(3, y).IsWaitingToPlaySpecialEffect());
	}

	[Fact]
	public void ABombClearsTheCellsAroundIt()
	{
		StartGame(Level(
			"O__GP",
			"D_M__",
			"___B_"));
		// The bulldozer rolls toward the bomb at 2,1. The O at 0,0 and the P at 4,0 lie two
		// columns from the bomb and survive.
		Game.Roll(0, 1, "right");
		Game.Wait(30);
		Game.Roll(1, 1, "right");
		Game.Wait(120);

		Assert.Equal("O ", Top(0, 0));
		Assert.Equal("P ", Top(4, 0));
		Assert.Equal(4, WorldScript.instance.totalScore);
	}

	[Fact]
	public void AColourSpecialSpinsThenClearsEveryCubeShowingItsColour()
	{
		StartGame(Level(
			"BB_BB_",
			"__R___",
			"GOYPRB"));
		// The roll completes the second theory case's five in a row, leaving a colour special at
		// 2,0.
		Game.Roll(2, 1, "back");
		string tops = "";
		// Reading the special's colour every 60 steps should give more than two colours, showing
		// that it spins.
		for (int i = 0; i < 6; i++)
		{
			Game.Wait(60);
			tops += Top(2, 0)[0];
		}
		// The colour it settles on is the colour cleared.
		char colour = Top(2, 0)[0];
		Game.Wait(300);

		Assert.True(tops.Distinct().Count() > 2);
		Assert.Equal("..", Top(2, 0));
		// Row 2 holds six different colours, so exactly one is cleared: five uppercase letters
		// remain, and none of them is the chosen colour.
		string row = string.Concat(Enumerable.Range(0, 6).Select(x => Top(x, 2)));
		Assert.Equal(5, row.Count(char.IsUpper));
		Assert.DoesNotContain(colour, row);
	}

	[Fact]
	public void ABulldozerSmashesWhatItRollsIntoUntilItsLivesRunOut()
	{
		StartGame(Level("DGOPB"));
		SkinnedMeshRenderer bulldozer = Game.Grid(0).GetCell(0, 0).cube.GetComponent<SkinnedMeshRenderer>();
		Game.Roll(0, 0, "right");
		Game.Wait(60);
		Assert.Equal('d', Top(1, 0)[1]);
		// The blend shape tracks the bulldozer's wear. After one smash its weight is 200/3, two
		// thirds of 100.
		Assert.Equal(200f / 3f, bulldozer.GetBlendShapeWeight(0), 3);

		// Two more smashes wear it out. No bulldozer mark is left in the row, the B at 4,0
		// survives, and the score is 3 + 1.
		Game.Roll(1, 0, "right");
		Game.Wait(60);
		Game.Roll(2, 0, "right");
		Game.Wait(120);
		Assert.DoesNotContain(Enumerable.Range(0, 5), x => Top(x, 0)[1] == 'd');
		Assert.Equal("B ", Top(4, 0));
		Assert.Equal(3 + 1, WorldScript.instance.totalScore);
	}

	[Fact]
	public void PaintColoursTheFaceThatLandsOnItAndBlockersAndColourSpecialsStayPut()
	{
		StartGame(Level(
			"Gr__",
			"#C_O"));
		// G rolls right three times, the first roll landing on the paint r at 1,0.
		for (int x = 0; x < 3; x++)
		{
			Game.Roll(x, 0, "right");
			Game.Wait(30);
		}
		// Unpainted, the face that rolled onto the paint would show yellow
		Assert.Equal("R ", Top(3, 0));

		// The blocker at 0,1 and the colour special at 1,1 stay where they are. These two rolls
		// add no move, so the count stays at the loop's three.
		Game.Roll(0, 1, "back");
		Game.Roll(1, 1, "back");
		Game.Wait(30);
		Assert.Equal("##", Top(0, 1));
		Assert.Equal('c', Top(1, 1)[1]);
		Assert.Equal(3, WorldScript.instance.totalNumberOfMoves);
	}

	// A cube rolled right onto the ice slides on to the first plain cell, stops against a cube, or slides off the edge,
	// falls and a cube like it respawns on the free cell it came from
	[Theory]
	[InlineData("Pii_", 3)]
	[InlineData("PiiR", 2)]
	[InlineData("Pii", 0)]
	public void ACubeRolledOntoIceSlidesUntilStoppedOrOffTheEdge(string ice, int stopsAt)
	{
		// A row of plain cubes under the ice row, cut to the ice row's length.
		StartGame(Level(ice, "GBOY".Substring(0, ice.Length)));
		Game.Roll(0, 0, "right");
		Game.Wait(120);

		Assert.Equal(1, WorldScript.instance.totalNumberOfMoves);
		// With stopsAt 3, P slides to the first plain cell and shows G; with 2, it stops against
		// the R at 3,0. With 0, it slides off, and the cube respawned at 0 shows P, like the one
		// that fell.
		Assert.Equal(stopsAt == 0 ? "P " : "G ", Top(stopsAt, 0));
		Assert.Equal("~~", Top(1, 0));
		Assert.Equal(stopsAt == 2 ? "G " : "~~", Top(2, 0));
	}

	[Fact]
	public void ACubeRollsOntoATouchingGridOfAnotherSizeAndAMatchCountsAcrossTheSeam()
	{
		LevelLayout level = Level(
			"___",
			"_RR",
			"__G");
		// The second grid starts at x 2 and is 2×2 against the first grid's 3×3. G rolled right
		// from 2,2 leaves grid 0 and lands on grid 1 at 0,1 showing P.
		StartGame(level.AddGrid(new Vector3(2f, 0f, 0f),
			"_Y",
			"__"));
		Game.Roll(2, 2, "right");
		Game.Wait(30);
		Assert.Equal("..", Top(2, 2));
		Assert.Equal("P ", Top(0, 1, 1));

		Game.Roll(1, 0, "left", 1);
		Game.Wait(60);
		// Each grid scores its own cells of the match across the seam: two in grid 0 and one in
		// grid 1.
		Assert.Equal(2, Game.Grid(0).score);
		Assert.Equal(1, Game.Grid(1).score);
	}

	[Fact]
	public void AMovesLevelEndsInSlowMotionSubmitsTheScoreAndATapReturnsToAFreshTitle()
	{
		LevelLayout level = Level(
			"RR_Y",
			"GBPO");
		// With one move allowed, the first roll ends the level.
		level.maxNumberOfMoves = 1;
		Start(level);
		Game.Wait(120);
		// Signing in lets the ending submit the score to Google Play.
		Game.Press("TitlescreenPanelScript.OnGooglePlayButton");
		Game.Wait(30);
		Game.Press("GameControllerScript.SetState", "Ingame");
		Game.Wait(30);
		Game.Tap();
		Game.Wait(30);

		string printed = Printed(() =>
		{
			Game.Roll(3, 0, "left");
			Game.Wait(180);
		});
		Assert.Equal(EGameState.LevelEnd, GameControllerScript.instance.state);
		Assert.False(WorldScript.instance.LevelSuccess());
		// The ending runs in slow motion at time scale 0.1, and the title restores 1.
		Assert.Equal(0.1f, Time.timeScale);
		Assert.Contains("[flurry] Score {Value=3}", printed);
		Assert.Contains("[gpg] score 3 submitted", printed);

		Game.Tap();
		Game.Wait(60);
		Assert.Equal(EGameState.Title, GameControllerScript.instance.state);
		Assert.Equal(1f, Time.timeScale);
		// The board reads as laid out again, not as it was played.
		Assert.Equal("R  R  .. Y ", Top(0, 0) + " " + Top(1, 0) + " " + Top(2, 0) + " " + Top(3, 0));

		// Y turned to R made RRR, scoring 3. The restart reads that saved score back.
		Start(level);
		Assert.Equal(3, SaveDataScript.instance.GetScore());
	}

	// Time ends at maximumTime and fails; a cleared board ends the level, a Score level succeeding only at minimumScore;
	// a board left with only specials is cleared
	[Theory]
	[InlineData(EGameRequirement.Time, 0, false, "RG", "BP")]
	[InlineData(EGameRequirement.Score, 3, true, "RRR")]
	[InlineData(EGameRequirement.Score, 4, false, "RRR")]
	[InlineData(EGameRequirement.Moves, 0, true, "RRR")]
	[InlineData(EGameRequirement.Moves, 0, true, "S__")]
	public void TheRequirementDecidesWhenTheLevelEndsAndWhetherItSucceeded(EGameRequirement requirement, int minimumScore, bool success, params string[] rows)
	{
		LevelLayout level = Level(rows);
		level.requirement = requirement;
		level.minimumScore = minimumScore;
		// Every case ends within the 120-step wait. "RG/BP" holds no match, so only the time can
		// end it, as a failure. RRR clears the board, succeeding with a minimum of 3 but not 4.
		// The lone special in "S__" gets cleared.
		level.maximumTime = 1.5f;
		StartGame(level);
		Assert.Equal(EGameState.Ingame, GameControllerScript.instance.state);

		Game.Wait(120);
		Assert.Equal(EGameState.LevelEnd, GameControllerScript.instance.state);
		Assert.Equal(success, WorldScript.instance.LevelSuccess());
	}

	[Fact]
	public void ATetrisLevelDropsCubesEverFasterUntilTheGridIsFull()
	{
		LevelLayout level = Level("___", "___");
		level.requirement = EGameRequirement.Tetris;
		StartGame(level);
		// Counts filled cells of the 3×2 grid, mapping cell index i to x = i % 3 and y = i / 3.
		Func<int> cubesOnGrid = () => Enumerable.Range(0, 6).Count(cell => Top(cell % 3, cell / 3) != "..");
		List<float> drops = new List<float>();
		int cubes = cubesOnGrid();
		// Runs for up to 2400 steps, stopping as soon as the level leaves Ingame.
		for (int frame = 0; frame < 60 * 40 && GameControllerScript.instance.state == EGameState.Ingame; frame++)
		{
			Game.Wait(1);
			int now = cubesOnGrid();
			if (now > cubes)
			{
				// Records the level timer on every step where the count of filled cells grew.
				drops.Add(WorldScript.instance.levelTimer);
			}
			cubes = now;
		}

		Assert.Equal(EGameState.LevelEnd, GameControllerScript.instance.state);
		Assert.Equal(6, cubes);
		// Gaps between successive drops. Each must be shorter than the one before, so gaps of 2.0,
		// 1.5, 1.2 pass but 2.0, 2.0 fail.
		float[] gaps = drops.Skip(1).Select((time, i) => time - drops[i]).ToArray();
		Assert.True(gaps.Length >= 3);
		Assert.True(gaps.Zip(gaps.Skip(1), (a, b) => b < a).All(faster => faster));
	}

	[Fact]
	public void AnInterstitialShowsEveryAdIntervalGames()
	{
		StartGame(Level("RRR"));
		string printed = "";
		// printed accumulates across games, so shown holds running totals. The first ad appears at
		// the third game's end.
		int[] shown = new int[3];
		for (int game = 0; game < 3; game++)
		{
			printed += Printed(() =>
			{
				Game.Wait(120);
				Assert.Equal(EGameState.LevelEnd, GameControllerScript.instance.state);
				Game.Tap();
				Game.Wait(30);
				Game.Press("GameControllerScript.SetState", "Ingame");
				Game.Wait(30);
			});
			shown[game] = Count(printed, "interstitial ad shown");
		}
		Assert.Equal(new[] { 0, 0, 1 }, shown);
	}

	[Fact]
	public void ABigMatchAwardsATokenPerCubeTimesTheMultiplierSavedWithASoundAndItsText()
	{
		Directory.CreateDirectory(Path.Combine(data, "cache"));
		// The cached config sets the token multiplier to 2.
		File.WriteAllText(Path.Combine(data, "cache", "android-appconfig.json"), "{\"products\": {\"cubes\": {\"tokenmultiplier\": 2}}}");
		LevelLayout level = Level(
			"GBB_B",
			"___R_");
		StartGame(level);
		string printed = Printed(() =>
		{
			Game.Roll(3, 1, "back");
			Game.Wait(60);
		});

		// Four matched cubes give 4 × 2 = 8 tokens, with one CollectToken sound per cube.
		Assert.Equal(4 * 2, SaveDataScript.instance.GetTokens());
		Assert.Equal(4, Count(printed, "play CollectToken"));
		ValueAndChangeDisplayScript display = GameControllerScript.instance.globalPanelScript.tokenDisplay;
		Assert.Equal("+2", display.changeLabel.text);
		Assert.Equal("BONUS", display.changeInfoLabel.text);

		// The restart reads the saved 8 tokens back.
		Start(level);
		Assert.Equal(8, SaveDataScript.instance.GetTokens());
	}
}
