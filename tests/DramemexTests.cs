/*
 * Integration tests for the cross-promotion feature: the game's remote config and images come from
 * a local Python static server, and the download and background load managers behind that feature
 * are exercised directly. Each test instance picks its own loopback port, captures console output
 * so log lines can be asserted, and records the server's GET lines so tests can count downloads.
 * The server process and the captured requests last across several Start calls within one test,
 * which is how a second start is shown to read the cache instead of downloading. WaitFor drives
 * the game frame by frame in real time until a download-driven condition holds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// The Dramemex cross-promotion against the config server (stubs/config-server served by Python),
// and the download and background load managers under it
public class DramemexTests : Play, IDisposable
{
	/// <summary>
	/// The store link the config gives for Rollers; the games panel and the startup ad are both
	/// expected to open it and log it.
	/// </summary>
	const string rollersURL = "https://play.google.com/store/apps/details?id=com.examplestudio.rollers";

	/// <summary>
	/// Chosen once per test instance. The Python server and the fake login portal both bind this
	/// port, and ServerURL is built from it.
	/// </summary>
	readonly int port = FreePort();
	/// <summary>
	/// Everything the game writes to Console ends up here from construction on, so tests can assert
	/// on lines such as the flurry events and "interstitial ad shown".
	/// </summary>
	readonly StringWriter output = new StringWriter();
	readonly TextWriter console = Console.Out;
	/// <summary>
	/// Filled on the server's stderr reader thread and read on the test thread, so both sides lock
	/// it. It is never cleared, so counts cover every run and restart within one test.
	/// </summary>
	readonly List<string> requests = new List<string>();
	Process server;

	string ServerURL { get { return "http://127.0.0.1:" + port + "/"; } }
	string Cache { get { return Path.Combine(data, "cache"); } }

	public DramemexTests()
	{
		// Redirected before any game code runs, so no log line from Start is lost.
		Console.SetOut(output);
	}

	void IDisposable.Dispose()
	{
		// The server is killed before the console is restored and the base cleanup runs.
		StopServer();
		Console.SetOut(console);
		Dispose();
	}

	static int FreePort()
	{
		// Binding port 0 lets the OS pick an unused port. The listener is stopped at once so the
		// server can take that port.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int free = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return free;
	}

	// python3 -m http.server on the repo's stubs/config-server, as README starts it; its log names each request
	void StartServer([CallerFilePath] string here = "")
	{
		// CallerFilePath gives the path of this source file at compile time. The loop climbs
		// parent folders until it finds the one holding README.md, which is taken as the
		// repository root.
		string repo = Path.GetDirectoryName(here);
		while (!File.Exists(Path.Combine(repo, "README.md")))
		{
			repo = Path.GetDirectoryName(repo);
		}
		// stderr is redirected because http.server writes its access log there. That log is the
		// only record of which files were fetched.
		ProcessStartInfo start = new ProcessStartInfo("python3") { RedirectStandardError = true, UseShellExecute = false };
		foreach (string arg in new[] { "-m", "http.server", "--bind", "127.0.0.1", port.ToString(), "--directory", Path.Combine(repo, "stubs", "config-server") })
		{
			start.ArgumentList.Add(arg);
		}
		// Without this, Python buffers stderr and request lines could arrive after Requests has
		// already counted.
		start.Environment["PYTHONUNBUFFERED"] = "1";
		server = Process.Start(start);
		// Only access-log lines carrying a quoted GET request line are kept. A null Data marks the
		// end of the stream and is skipped.
		server.ErrorDataReceived += (sender, line) => { lock (requests) { if (line.Data != null && line.Data.Contains("\"GET ")) requests.Add(line.Data); } };
		server.BeginErrorReadLine();
		Stopwatch clock = Stopwatch.StartNew();
		// The process is up before the socket accepts connections, so the port is polled every 20
		// ms for at most 10 seconds.
		while (!Listening())
		{
			Assert.True(clock.Elapsed.TotalSeconds < 10, "the config server did not start");
			Thread.Sleep(20);
		}
	}

	bool Listening()
	{
		try
		{
			// A completed connect means the server is accepting. Refusal throws SocketException,
			// which the catch turns into false.
			using (TcpClient client = new TcpClient("127.0.0.1", port))
			{
				return true;
			}
		}
		catch (SocketException)
		{
			return false;
		}
	}

	void StopServer()
	{
		if (server != null)
		{
			// WaitForExit makes sure the port is free before a later StartServer, or the portal,
			// binds it again. Setting the field to null makes a second call do nothing.
			server.Kill();
			server.WaitForExit();
			server = null;
		}
	}

	// How many times the server was asked for an address that starts with path
	int Requests(string path)
	{
		// Log lines arrive asynchronously, so the count waits 100 ms for recent requests to be
		// read.
		Thread.Sleep(100);
		lock (requests)
		{
			// Because "GET /" is prefixed, the path matches as a prefix of the requested address.
			// "android-appconfig.json?t=" therefore counts only fetches that carry a t query,
			// while "android-appconfig.json" counts every fetch of the config.
			return requests.Count(r => r.Contains("\"GET /" + path));
		}
	}

	// Steps frames until the condition holds, giving the downloads real time
	static void WaitFor(Func<bool> condition)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!condition())
		{
			// Each pass sleeps 2 ms of wall time and steps one game frame, so real network work
			// can finish. The test fails after 15 seconds.
			Assert.True(clock.Elapsed.TotalSeconds < 15, "timed out");
			Thread.Sleep(2);
			Game.Wait(1);
		}
	}

	bool Cached(string file)
	{
		return File.Exists(Path.Combine(Cache, file));
	}

	// The first run against the server, until the startup ad's image, the banners and the badge are downloaded
	void FirstStart(LevelLayout level = null)
	{
		StartServer();
		Start(level, ServerURL);
		// The first start is treated as settled only when four things hold: the controller exists,
		// the badge sprite is set, the last banner is on disk, and no download is still running.
		WaitFor(() => GameControllerScript.instance != null && Badge() != null && Cached("banners/stackers.png") && !DownloadManagerScript.instance.Downloading());
	}

	// The startup ad panel is up with its image (it fades in over half a second)
	static bool AdShown()
	{
		DramemexAdPanelScript ad = DramemexAdPanelScript.instance;
		// The panel being active is not enough. The image must also be loaded into its texture.
		return ad != null && ad.gameObject.activeSelf && ad.adTexture.mainTexture != null;
	}

	static Sprite Badge()
	{
		return GameControllerScript.instance.globalPanelScript.dramemexButton.GetComponent<UI2DSprite>().sprite2D;
	}

	static string[] Files(string folder)
	{
		// Paths are made relative to the folder and sorted, so the comparisons below do not depend
		// on the order of the file system.
		return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(folder, f)).OrderBy(f => f).ToArray();
	}

	[Fact]
	public void TheFirstStartDownloadsTheConfigAndImagesAndTheGamesPanelListsAndOpensTheOtherGames()
	{
		FirstStart();

		// Exactly one timestamped fetch of the config, and the cache then holds the config plus
		// each image the config lists.
		Assert.Equal(1, Requests("android-appconfig.json?t="));
		Assert.Equal(new[] { "android-appconfig.json", "badges/rollers.png", "banners/rollers.png", "banners/stackers.png", "startupads/rollers.png" }, Files(Cache));
		// The stub badge image loads as a texture one pixel wide.
		Assert.Equal(1, Badge().texture.width);

		// The games panel is opened through the same state push a button would make. Its items
		// follow the config's order, each with a loaded banner.
		Game.Press("GameControllerScript.PushState", "DramemexGames");
		WaitFor(() => DramemexGamesPanelScript.instance.GetPanelState() == PanelScript.EState.Open);
		GameItemScript[] items = DramemexGamesPanelScript.instance.scrollView.GetComponentsInChildren<GameItemScript>();
		Assert.Equal(new[] { "Rollers: roll the balls home", "Stackers: build the highest tower" }, items.Select(i => i.infoLabel.text));
		Assert.All(items, i => Assert.NotNull(i.bannerTexture.mainTexture));

		// Selecting the first item must both open the store link and log a BannerLink analytics
		// event with it.
		items[0].OnItemSelected();
		Assert.Equal(new[] { rollersURL }, EngineHost.openedURLs);
		Assert.Contains("[flurry] BannerLink {URL=" + rollersURL + "}", output.ToString());
	}

	[Fact]
	public void TheNextStartLoadsTheCachedConfigWithoutDownloadingItShowsTheStartupAdAndDeletesUnusedFiles()
	{
		// Placeholder files for a game the config does not list are planted in each image folder.
		// The next start should delete them.
		FirstStart();
		WaitFor(AdShown);
		foreach (string folder in new[] { "banners", "startupads", "badges" })
		{
			File.WriteAllBytes(Path.Combine(Cache, folder, "oldgame.png"), new byte[1]);
		}

		// This is the same server process, so the config count below covers both runs. A total of
		// 1 proves the second start read the cached config.
		Start(null, ServerURL);
		WaitFor(AdShown);
		DramemexAdPanelScript ad = DramemexAdPanelScript.instance;
		Assert.Equal("Play Rollers, free!", ad.startupText.text);
		Assert.Equal(1, ad.adTexture.mainTexture.width);
		Assert.Equal(1, Requests("android-appconfig.json"));
		Assert.DoesNotContain(Files(Cache), f => f.Contains("oldgame"));

		// An interstitial asked for while the startup ad is up is not shown: the log stays free of
		// it until after Cancel.
		AdControllerScript.instance.DisplayInterstitialAd();
		// Sixty frames cover the half-second fade-in before the buttons are pressed.
		Game.Wait(60);
		Game.Press("DramemexAdPanelScript.PressedViewAd");
		Assert.Equal(new[] { rollersURL }, EngineHost.openedURLs);
		Assert.Contains("[flurry] AdLink {URL=" + rollersURL + "}", output.ToString());
		Game.Press("DramemexAdPanelScript.PressedCancel");
		WaitFor(() => !AdShown());
		Assert.DoesNotContain("interstitial ad shown", output.ToString());
		// With the startup ad closed, the same call now shows the interstitial.
		AdControllerScript.instance.DisplayInterstitialAd();
		Assert.Contains("interstitial ad shown", output.ToString());

		// One startup ad image a run: the next one came during this run, and the next start shows it
		WaitFor(() => Cached("startupads/stackers.png") && !DownloadManagerScript.instance.Downloading());
		// A third start in the same test shows the second game's ad, whose image was cached during
		// the previous run.
		Start(null, ServerURL);
		WaitFor(AdShown);
		Assert.Equal("Play Stackers, free!", DramemexAdPanelScript.instance.startupText.text);
	}

	[Fact]
	public void TheConfigSetsTheTokenMultiplierTheVideoRewardTheAdIntervalAndTheChristmasCountdown()
	{
		// One move allowed means a single roll ends each game, so the loop below plays two full
		// games quickly.
		LevelLayout oneMove = new LevelLayout().AddGrid(Vector3.zero, "RG_", "BPY");
		oneMove.maxNumberOfMoves = 1;
		FirstStart(oneMove);
		WaitFor(AdShown);
		Game.Wait(60);
		Game.Press("DramemexAdPanelScript.PressedCancel");
		WaitFor(() => !AdShown());

		GameControllerScript.instance.AwardTokens(5, "");
		AdControllerScript.instance.DisplayVideoAd();
		Game.Wait(1);
		// Expects 60 tokens, written as 10 + 50: the five awarded tokens after the config's
		// multiplier, plus the video reward. The config's countdown setting keeps the Christmas
		// display hidden.
		Assert.Equal(10 + 50, SaveDataScript.instance.GetTokens());
		Assert.False(GameControllerScript.instance.titlePanel.timeTillChristmasDisplay.activeSelf);

		// No interstitial may appear after the first game. The assertion after the loop shows one
		// appears by the end of the second, which is the configured interval.
		for (int game = 1; game <= 2; game++)
		{
			Assert.DoesNotContain("interstitial ad shown", output.ToString());
			Game.Press("GameControllerScript.SetState", "Ingame");
			Game.Wait(30);
			Game.Tap();
			Game.Roll(1, 0, "right");
			WaitFor(() => GameControllerScript.instance.state == EGameState.LevelEnd);
			Game.Tap();
			Game.Wait(60);
		}
		Assert.Contains("interstitial ad shown", output.ToString());
	}

	[Fact]
	public void AFileIsQueuedOnceAFailedOrRefusedDownloadCallsBackFalseAndIsRetriedAfterItsRetryTime()
	{
		// A network's login page answers every address and names itself in its Location header
		HttpListener portal = new HttpListener();
		// The listener takes the server's port before the game starts, so every download gets this
		// HTML page instead of the file.
		portal.Prefixes.Add(ServerURL);
		portal.Start();
		Task.Run(async () =>
		{
			while (true)
			{
				HttpListenerContext context = await portal.GetContextAsync();
				context.Response.AddHeader("Location", ServerURL + "login");
				context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("<html>log in</html>"));
				context.Response.Close();
			}
		});
		Start(null, ServerURL);
		List<bool> results = new List<bool>();
		// The same file is queued twice with a 2-second retry time. The single request counted
		// later shows the duplicate did not cause a second download.
		DownloadManagerScript.instance.AddToQueue("banners/rollers.png", (file, success) => results.Add(success), 2f);
		DownloadManagerScript.instance.AddToQueue("banners/rollers.png", (file, success) => results.Add(success), 2f);
		// The refused download calls back false and leaves nothing in the cache.
		WaitFor(() => results.Count == 1);
		Assert.False(results[0]);
		Assert.False(Cached("banners/rollers.png"));

		// The portal must release the port before the Python server can bind it. The queued file
		// is then retried after its retry time and succeeds.
		portal.Close();
		StartServer();
		WaitFor(() => results.Count == 2);
		Assert.True(results[1]);
		Assert.True(Cached("banners/rollers.png"));
		// The download is written under a ".saving" name first, and that name must be gone once
		// the file is in place.
		Assert.False(Cached("banners/rollers.png.saving"));
		Assert.Equal(1, Requests("banners/rollers.png"));

		// http.server answers a file it does not have with an error, and the manager reports that
		// as false.
		DownloadManagerScript.instance.AddToQueue("banners/missing.png", (file, success) => results.Add(success), 2f);
		WaitFor(() => results.Count == 3);
		Assert.False(results[2]);
	}

	[Fact]
	public void TheBackgroundLoaderAnswersFalseForAFileNotInTheCacheCallsEveryWaiterAndUnloads()
	{
		Start(null, ServerURL);
		BackgroundLoadManagerScript loader = BackgroundLoadManagerScript.instance;
		List<string> calls = new List<string>();
		// Nothing is cached yet, so LoadFile returns false. The expected call list later shows
		// this callback is never invoked.
		Assert.False(loader.LoadFile("banners/rollers.png", (file, success) => calls.Add("none")));

		// Three known bytes are written straight into the cache, so the loaded data can be
		// compared exactly.
		File.WriteAllBytes(Path.Combine(Cache, "banners", "rollers.png"), new byte[] { 1, 2, 3 });
		// Two waiters on the same file both get true; the load stays pending until frames run.
		Assert.True(loader.LoadFile("banners/rollers.png", (file, success) => calls.Add("first " + success)));
		Assert.True(loader.LoadFile("banners/rollers.png", (file, success) => calls.Add("second " + success)));
		Assert.True(loader.PendingLoad("banners/rollers.png"));
		// Three frames are enough for the background load, and both callbacks fire in the order
		// they were registered.
		Game.Wait(3);
		Assert.Equal(new[] { "first True", "second True" }, calls);
		Assert.False(loader.PendingLoad("banners/rollers.png"));
		DateTime date;
		Assert.Equal(new byte[] { 1, 2, 3 }, loader.GetFileData("banners/rollers.png", out date).bytes);

		// For a file that is already loaded, the callback runs inside LoadFile, with no frame
		// stepped.
		loader.LoadFile("banners/rollers.png", (file, success) => calls.Add("third " + success));
		Assert.Equal("third True", calls.Last());
		// After unloading, GetFileData returns null for the file.
		loader.UnloadFile("banners/rollers.png");
		Assert.Null(loader.GetFileData("banners/rollers.png", out date));
	}
}
