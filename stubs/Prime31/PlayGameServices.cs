// Stand-in for Prime31's Google Play Games plugin (PlayGameServices, GPGManager, GPGSnapshot): there is no Google account
// or server; an explicit sign-in succeeds while the device is online (Application.internetReachability), a silent one
// only once an explicit one has happened in this process, an achievement unlocks only while signed in, scores and screens
// are printed, and snapshots are kept in memory with their time. Events are raised at once.
using System;
using System.Collections.Generic;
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
		static bool signedIn = false;	// an account was chosen by an explicit sign-in (until signOut)
		static HashSet<string> unlockedAchievements = new HashSet<string>();
		static Dictionary<string, GPGSnapshot> snapshots = new Dictionary<string, GPGSnapshot>();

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

			signedIn = true;
			Console.WriteLine("[gpg] signed in");
			GPGManager.authenticationSucceededEvent?.Invoke(string.Empty);
		}

		public static void attemptSilentAuthentication()
		{
			if (signedIn)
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
			signedIn = false;
			Console.WriteLine("[gpg] signed out");
		}

		public static void submitScore(string leaderboardId, long score, string scoreTag)
		{
			Console.WriteLine("[gpg] score " + score + " submitted to leaderboard " + leaderboardId);
		}

		public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
		{
			if (!signedIn)
			{
				Console.WriteLine("[gpg] achievement " + achievementId + " not unlocked: not signed in");
				GPGManager.unlockAchievementFailedEvent?.Invoke(achievementId, "not signed in");
				return;
			}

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

		public static void saveSnapshot(string snapshotName, bool createIfMissing, byte[] data, string description, GPGSnapshotConflictPolicy conflictPolicy)
		{
			if (!createIfMissing && !snapshots.ContainsKey(snapshotName))
			{
				GPGManager.saveSnapshotFailedEvent?.Invoke("snapshot " + snapshotName + " does not exist");
				return;
			}

			GPGSnapshot snapshot = new GPGSnapshot();
			snapshot.metadata = new GPGSnapshotMetadata();
			snapshot.metadata.lastModifiedTimestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			snapshot.snapshotData = data;
			snapshots[snapshotName] = snapshot;

			Console.WriteLine("[gpg] snapshot " + snapshotName + " saved (" + data.Length + " bytes)");
			GPGManager.saveSnapshotSucceededEvent?.Invoke();
		}

		public static void loadSnapshot(string snapshotName)
		{
			GPGSnapshot snapshot;
			if (snapshots.TryGetValue(snapshotName, out snapshot))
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
			snapshots.Remove(snapshotName);
			Console.WriteLine("[gpg] snapshot " + snapshotName + " deleted");
		}
	}
}
