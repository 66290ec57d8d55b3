// Stand-in for Prime31's Google Play Games plugin (PlayGameServices, GPGManager, GPGSnapshot): there is no Google account
// or server; an explicit sign-in succeeds while the device is online (Application.internetReachability), a silent one
// only while the account an explicit one chose is kept (until signOut), an achievement unlocks only while signed in,
// scores and screens are printed. The chosen account and the snapshots with their time are the device's: kept in a file
// beside the PlayerPrefs file, so a restart keeps them. Events are raised at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Prime31
{
	public enum GPGSnapshotConflictPolicy
	{
		LastKnownGood
	}

	public class GPGSnapshotMetadata
	{
		public double lastModifiedTimestamp;	// milliseconds since 1970
	}

	public class GPGSnapshot
	{
		public GPGSnapshotMetadata metadata;
		public byte[] snapshotData;
	}

	// The plugin's event hub: the callers add and remove their handlers, PlayGameServices raises them
	public static class GPGManager
	{
		public static Action<string> authenticationSucceededEvent;
		public static Action<string> authenticationFailedEvent;
		public static Action<string, string> unlockAchievementFailedEvent;
		public static Action<string, bool> unlockAchievementSucceededEvent;
		public static Action<GPGSnapshot> loadSnapshotSucceededEvent;
		public static Action<string> loadSnapshotFailedEvent;
		public static Action saveSnapshotSucceededEvent;
		public static Action<string> saveSnapshotFailedEvent;
	}

	public static class PlayGameServices
	{
		/// <summary>
		/// These are kept only in memory and shared by every account, so a restart forgets them;
		/// Play Games keeps each player's unlocked achievements on its servers.
		/// </summary>
		static HashSet<string> unlockedAchievements = new HashSet<string>();

		// What the device keeps: read at each use, written at each change
		class Device
		{
			public bool signedIn;	// an account was chosen by an explicit sign-in (until signOut)
			public Dictionary<string, GPGSnapshot> snapshots = new Dictionary<string, GPGSnapshot>();
		}

		static readonly JsonSerializerOptions withFields = new JsonSerializerOptions { IncludeFields = true };

		static string FilePath { get { return EngineHost.dataFolder == null ? null : Path.Combine(EngineHost.dataFolder, "playgames.json"); } }

		static Device Read()
		{
			return FilePath != null && File.Exists(FilePath) ? JsonSerializer.Deserialize<Device>(File.ReadAllText(FilePath), withFields) : new Device();
		}

		static void Write(Device device)
		{
			if (FilePath != null && Directory.Exists(EngineHost.dataFolder))
				File.WriteAllText(FilePath, JsonSerializer.Serialize(device, withFields));
		}

		public static void enableDebugLog(bool shouldEnable)
		{
			// The stand-in always prints what it does
		}

		public static void authenticate()
		{
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				Console.WriteLine("[gpg] sign-in failed: no connection");
				GPGManager.authenticationFailedEvent?.Invoke("no connection");
				return;
			}

			Device device = Read();
			device.signedIn = true;
			Write(device);
			Console.WriteLine("[gpg] signed in");
			GPGManager.authenticationSucceededEvent?.Invoke(string.Empty);
		}

		public static void attemptSilentAuthentication()
		{
			if (Read().signedIn)
			{
				Console.WriteLine("[gpg] signed in silently");
				GPGManager.authenticationSucceededEvent?.Invoke(string.Empty);
			}
			else
			{
				Console.WriteLine("[gpg] silent sign-in failed: no account signed in");
				GPGManager.authenticationFailedEvent?.Invoke("no account signed in");
			}
		}

		public static void signOut()
		{
			Device device = Read();
			device.signedIn = false;
			Write(device);
			Console.WriteLine("[gpg] signed out");
		}

		public static void submitScore(string leaderboardId, long score, string scoreTag)
		{
			Console.WriteLine("[gpg] score " + score + " submitted to leaderboard " + leaderboardId);
		}

		public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
		{
			if (!Read().signedIn)
			{
				Console.WriteLine("[gpg] achievement " + achievementId + " not unlocked: not signed in");
				GPGManager.unlockAchievementFailedEvent?.Invoke(achievementId, "not signed in");
				return;
			}

			// Any id unlocks here; Play Games rejects ids that are not defined for the game.
			bool newlyUnlocked = unlockedAchievements.Add(achievementId);
			Console.WriteLine("[gpg] achievement " + achievementId + (newlyUnlocked ? " unlocked" : " already unlocked"));
			GPGManager.unlockAchievementSucceededEvent?.Invoke(achievementId, newlyUnlocked);
		}

		public static void showLeaderboard(string leaderboardId)
		{
			Console.WriteLine("[gpg] showing leaderboard " + leaderboardId);
		}

		public static void showAchievements()
		{
			Console.WriteLine("[gpg] showing achievements (" + unlockedAchievements.Count + " unlocked)");
		}

		/// <summary>
		/// This works without sign-in and ignores description and conflictPolicy; Play Games needs
		/// a signed-in player and stores the description with the snapshot.
		/// </summary>
		public static void saveSnapshot(string snapshotName, bool createIfMissing, byte[] data, string description, GPGSnapshotConflictPolicy conflictPolicy)
		{
			Device device = Read();
			if (!createIfMissing && !device.snapshots.ContainsKey(snapshotName))
			{
				GPGManager.saveSnapshotFailedEvent?.Invoke("snapshot " + snapshotName + " does not exist");
				return;
			}

			GPGSnapshot snapshot = new GPGSnapshot();
			snapshot.metadata = new GPGSnapshotMetadata();
			snapshot.metadata.lastModifiedTimestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			snapshot.snapshotData = data;
			device.snapshots[snapshotName] = snapshot;
			Write(device);

			Console.WriteLine("[gpg] snapshot " + snapshotName + " saved (" + data.Length + " bytes)");
			GPGManager.saveSnapshotSucceededEvent?.Invoke();
		}

		public static void loadSnapshot(string snapshotName)
		{
			GPGSnapshot snapshot;
			if (Read().snapshots.TryGetValue(snapshotName, out snapshot))
			{
				Console.WriteLine("[gpg] snapshot " + snapshotName + " loaded");
				GPGManager.loadSnapshotSucceededEvent?.Invoke(snapshot);
			}
			else
			{
				Console.WriteLine("[gpg] snapshot " + snapshotName + " not found");
				GPGManager.loadSnapshotFailedEvent?.Invoke("snapshot " + snapshotName + " does not exist");
			}
		}

		public static void deleteSnapshot(string snapshotName)
		{
			Device device = Read();
			device.snapshots.Remove(snapshotName);
			Write(device);
			Console.WriteLine("[gpg] snapshot " + snapshotName + " deleted");
		}
	}
}
