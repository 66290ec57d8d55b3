/*
 * Drives the built scenes with no player present. Start resets EngineHost, seeds Unity's random
 * generator and registers the scenes; after that, time moves only when Wait steps EngineHost in
 * fixed 1/60 s frames. Roll, Tap and Press feed input through EngineHost.SetMouse or a sent
 * OnClick, then step frames before returning. Show, Board and Cell read the controllers and grids
 * back as text, finding grids by the names the level builder gives them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

// Unity's part at run time: starts the build list, steps frames and gives the player's input
public static class Game
{
	public const float frameTime = 1f / 60f;

	/// <summary>
	/// The data folder is set before Reset. The fixed seed makes Unity's random sequence repeat
	/// between runs, and a server URL is written to PlayerPrefs only when one is given.
	/// </summary>
	public static void Start(string dataFolder, string serverURL = null, int seed = 1)
	{
		EngineHost.dataFolder = dataFolder;
		EngineHost.Reset();
		UnityEngine.Random.InitState(seed);
		if (serverURL != null)
		{
			PlayerPrefs.SetString("ServerURL", serverURL);
			PlayerPrefs.Save();
		}
		Scenes.Register();
		Wait(1);
	}

	public static void Wait(int frames)
	{
		for (int i = 0; i < frames; i++)
		{
			EngineHost.Step(frameTime);
		}
	}

	// Drags the cube on cell x, y one cell the way given, as a finger would
	public static void Roll(int x, int y, string direction, int grid = 0)
	{
		// Presses on the cell's screen point, then moves a quarter cell per frame (0.25, 0.5,
		// 0.75, 1.0 of the way), then releases at the end: six frames in all. An unknown direction
		// throws before any input is sent.
		GridScript gridScript = Grid(grid);
		Transform board = gridScript.transform.parent;
		Vector3 from = board.TransformPoint(gridScript.GetGridPositionLocal(x, y));
		Vector3 way = Vector3.zero;
		switch (direction)
		{
			case "left": way = -board.right; break;
			case "right": way = board.right; break;
			case "forward": way = board.forward; break;
			case "back": way = -board.forward; break;
			default: throw new ArgumentException("no such direction: " + direction);
		}
		Vector3 screen = Camera.main.WorldToScreenPoint(from);
		EngineHost.SetMouse(screen, true);
		Wait(1);
		for (int i = 1; i <= 4; i++)
		{
			screen = Camera.main.WorldToScreenPoint(from + way * (i / 4f));
			EngineHost.SetMouse(screen, true);
			Wait(1);
		}
		EngineHost.SetMouse(screen, false);
		Wait(1);
	}

	// A tap on empty screen
	public static void Tap()
	{
		Vector3 corner = new Vector3(4f, 4f, 0f);
		EngineHost.SetMouse(corner, true);
		Wait(1);
		EngineHost.SetMouse(corner, false);
		Wait(1);
	}

	// A tap on the i-th button on screen whose onClick calls Type.Method (with those arguments, when given):
	// "Type[#i].Method"; false, and nothing called, when there is none
	public static bool Press(string target, params string[] args)
	{
		// For "GlobalPanelScript#1.Open" the type becomes GlobalPanelScript, the index 1 and the
		// method Open; without "#" the index is 0. The target must contain a dot.
		string typeName = target.Substring(0, target.LastIndexOf('.'));
		string methodName = target.Substring(target.LastIndexOf('.') + 1);
		int index = 0;
		if (typeName.Contains("#"))
		{
			index = int.Parse(typeName.Substring(typeName.IndexOf('#') + 1));
			typeName = typeName.Substring(0, typeName.IndexOf('#'));
		}
		// A match needs an enabled, visible button whose onClick has a delegate with the same
		// short type name and method. When args are given, its parameters' ToString values must
		// also equal them in order. The index counts in the order FindObjectsOfType returns.
		UIButton button = UnityEngine.Object.FindObjectsOfType<UIButton>()
			.Where(b => b.isEnabled && Seen(b) && b.onClick.Any(d => d.target != null && d.target.GetType().Name == typeName && d.methodName == methodName
				&& (args.Length == 0 || args.SequenceEqual(d.parameters.Select(p => p.ToString())))))
			.ElementAtOrDefault(index);
		if (button == null)
		{
			Console.WriteLine("no button on screen calls " + target + " " + string.Join(" ", args));
			return false;
		}
		button.gameObject.SendMessage("OnClick");
		Wait(1);
		return true;
	}

	// Live components of a type, those on closed panels too
	public static List<Component> Live(Type type)
	{
		// FindObjectsOfType returns only active objects, so this collects their roots once each
		// and then takes every component below them, inactive ones included. A hierarchy that is
		// inactive at its root is not reached.
		return UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.root).Distinct()
			.SelectMany(root => root.GetComponentsInChildren<Component>(true)).Where(type.IsInstanceOfType).ToList();
	}

	public static GridScript Grid(int index)
	{
		return UnityEngine.Object.FindObjectsOfType<GridScript>().First(g => g.name == "Grid" + index);
	}

	// What the screen shows, as text
	public static string Show()
	{
		StringBuilder text = new StringBuilder();
		text.Append("state: " + GameControllerScript.instance.state);
		if (WorldScript.instance != null)
		{
			text.Append("  score: " + WorldScript.instance.totalScore + "  moves: " + WorldScript.instance.totalNumberOfMoves + "/" + WorldScript.instance.maxNumberOfMoves);
		}
		text.AppendLine("  tokens: " + SaveDataScript.instance.GetTokens());
		foreach (MonoBehaviour panel in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.GetType().Name.EndsWith("PanelScript")))
		{
			PropertyInfo state = panel.GetType().GetProperty("state");
			// Panel state comes from GetPanelState for a PanelScript, otherwise from a public
			// state property read by reflection, otherwise it is an empty string.
			object panelState = panel is PanelScript ? ((PanelScript)panel).GetPanelState() : state != null ? state.GetValue(panel) : "";
			text.Append("panel " + panel.GetType().Name + " (" + panelState + ")");
			foreach (UILabel label in panel.GetComponentsInChildren<UILabel>().Where(Seen))
			{
				if (!string.IsNullOrEmpty(label.text))
				{
					text.Append(" [" + label.text.Replace("\n", " ") + "]");
				}
			}
			foreach (UIButton button in panel.GetComponentsInChildren<UIButton>().Where(b => b.normalSprite != null && Seen(b)))
			{
				text.Append(" <" + button.normalSprite + ">");
			}
			text.AppendLine();
		}
		if (GameControllerScript.instance.IsTutorialDisplayed())
		{
			text.AppendLine("tutorial shown");
		}
		if (WorldScript.instance != null)
		{
			for (int i = 0; i < Scenes.level.grids.Count; i++)
			{
				text.Append(Board(Grid(i)));
			}
		}
		return text.ToString();
	}

	// Not under a faded-out widget or panel (a closed panel is inactive)
	static bool Seen(Component c)
	{
		// Walks from the component up to the root; a UIRect with alpha 0 or less anywhere along
		// the way hides it.
		for (Transform t = c.transform; t != null; t = t.parent)
		{
			if (t.GetComponents<UIRect>().Any(r => r.alpha <= 0f))
			{
				return false;
			}
		}
		return true;
	}

	// The board from the back row down, each cell its cube's top colour and kind
	public static string Board(GridScript grid)
	{
		StringBuilder text = new StringBuilder(grid.name + ":\n");
		// Rows print from sizeY-1 down to 0, so the back row comes first and the front row, gridY
		// 0, comes last.
		for (int y = grid.sizeY - 1; y >= 0; y--)
		{
			for (int x = 0; x < grid.sizeX; x++)
			{
				text.Append(" " + Cell(grid, x, y));
			}
			text.AppendLine();
		}
		return text.ToString();
	}

	public static string Cell(GridScript grid, int x, int y)
	{
		CellScript cell = grid.GetCell(x, y);
		if (cell == null)
		{
			return "xx";
		}
		if (cell.cube == null)
		{
			// A cell without a cube shows "xx" for no cell, "~~" for ice, ".." for normal, and
			// "**" for any other behaviour.
			return cell.behaviour == ECellBehaviour.Ice ? "~~" : cell.behaviour == ECellBehaviour.Normal ? ".." : "**";
		}
		string colour = cell.cube.GetColourForSideWorldSpace(ECubeSide.PlusY).ToString().Substring(0, 1);
		switch (cell.cube.type)
		{
			case ECubeType.StripeSpecial: return colour + "s";
			case ECubeType.ColourSpecial: return colour + "c";
			case ECubeType.BulldozerSpecial: return colour + "d";
			case ECubeType.BombSpecial: return colour + "m";
			case ECubeType.Blocker: return "##";
		}
		// A cube shows the first letter of its top colour's name, then a space in the Normal state
		// or "*" otherwise. Specials put their own letter after the colour letter, and blockers
		// show "##".
		return colour + (cell.cube.state == CubeScript.EState.Normal ? " " : "*");
	}
}
