// Stand-in for Steamworks.NET and, behind it, the Steam client and Steam's servers, which these
// machines lack and no registry serves. It holds only what src/ calls. SteamAPI.Init starts a
// session for the app id in steam_appid.txt in the working directory, as for a game started
// outside Steam; the achievements the app has registered are read from steam_achievements.txt
// beside it, a line each: API name, display name and description, separated by tabs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Steamworks
{
	public struct AppId_t
	{
		public static readonly AppId_t Invalid = new AppId_t(0);

		public uint m_AppId;

		public AppId_t(uint value)
		{
			m_AppId = value;
		}
	}

	public struct CGameID
	{
		private readonly ulong m_GameID;

		public CGameID(AppId_t appId)
		{
			m_GameID = appId.m_AppId;
		}

		public static explicit operator ulong(CGameID gameID)
		{
			return gameID.m_GameID;
		}
	}

	public struct UserAchievementStored_t
	{
		public ulong m_nGameID;
		public string m_rgchAchievementName;
		public uint m_nCurProgress;
		public uint m_nMaxProgress;
	}

	public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

	public class Callback<T>
	{
		/// <summary>
		/// Registers func for the session; RunCallbacks calls it with each queued callback of type T.
		/// </summary>
		public static Callback<T> Create(Action<T> func)
		{
			SteamSession.Current.Handlers.Add(callback => {
				if (callback is T) {
					func((T)callback);
				}
			});
			return new Callback<T>();
		}
	}

	/// <summary>
	/// One Steam session, from SteamAPI.Init to SteamAPI.Shutdown.
	/// </summary>
	internal class SteamSession
	{
		private static SteamSession s_Current;

		public uint AppId;
		// API name to display name and description.
		public readonly Dictionary<string, string[]> Registered = new Dictionary<string, string[]>();
		public readonly HashSet<string> Achieved = new HashSet<string>();
		public readonly List<string> SetSinceStore = new List<string>();
		public readonly Queue<object> Callbacks = new Queue<object>();
		public readonly List<Action<object>> Handlers = new List<Action<object>>();
		public SteamAPIWarningMessageHook_t WarningHook;

		public static SteamSession Current {
			get {
				if (s_Current == null) {
					throw new InvalidOperationException("Steam is not started: SteamAPI.Init has not succeeded.");
				}
				return s_Current;
			}
		}

		public static bool Start()
		{
			uint appId;
			if (!File.Exists("steam_appid.txt") || !uint.TryParse(File.ReadAllText("steam_appid.txt").Trim(), out appId)) {
				return false;
			}
			s_Current = new SteamSession { AppId = appId };
			if (File.Exists("steam_achievements.txt")) {
				foreach (string line in File.ReadAllLines("steam_achievements.txt"))
				{
					string[] fields = line.Split('\t');
					if (fields.Length == 3) {
						s_Current.Registered[fields[0]] = new[] { fields[1], fields[2] };
					}
				}
			}
			return true;
		}

		public static void Stop()
		{
			// Reading Current throws when no session is running.
			_ = Current;
			s_Current = null;
		}
	}

	public static class SteamAPI
	{
		// A game started outside Steam is never relaunched here.
		public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
		{
			return false;
		}

		public static bool Init()
		{
			return SteamSession.Start();
		}

		public static void Shutdown()
		{
			SteamSession.Stop();
		}

		public static void RunCallbacks()
		{
			SteamSession session = SteamSession.Current;
			while (session.Callbacks.Count > 0)
			{
				object callback = session.Callbacks.Dequeue();
				foreach (Action<object> handler in session.Handlers.ToArray())
				{
					handler(callback);
				}
			}
		}
	}

	public static class SteamClient
	{
		public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
		{
			SteamSession.Current.WarningHook = pFunction;
		}
	}

	public static class SteamUtils
	{
		public static AppId_t GetAppID()
		{
			return new AppId_t(SteamSession.Current.AppId);
		}
	}

	public static class SteamUserStats
	{
		/// <summary>
		/// Marks a registered achievement achieved. For any other name it warns through the hook and returns false.
		/// </summary>
		public static bool SetAchievement(string pchName)
		{
			SteamSession session = SteamSession.Current;
			if (!session.Registered.ContainsKey(pchName)) {
				if (session.WarningHook != null) {
					session.WarningHook(1, new StringBuilder("SetAchievement: '" + pchName + "' is not an achievement of app " + session.AppId));
				}
				return false;
			}
			session.Achieved.Add(pchName);
			if (!session.SetSinceStore.Contains(pchName)) {
				session.SetSinceStore.Add(pchName);
			}
			return true;
		}

		/// <summary>
		/// Queues a UserAchievementStored_t for each achievement set since the last store.
		/// </summary>
		public static bool StoreStats()
		{
			SteamSession session = SteamSession.Current;
			foreach (string name in session.SetSinceStore)
			{
				session.Callbacks.Enqueue(new UserAchievementStored_t { m_nGameID = session.AppId, m_rgchAchievementName = name });
			}
			session.SetSinceStore.Clear();
			return true;
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			SteamSession session = SteamSession.Current;
			pbAchieved = session.Achieved.Contains(pchName);
			return session.Registered.ContainsKey(pchName);
		}

		public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
		{
			string[] text;
			if (!SteamSession.Current.Registered.TryGetValue(pchName, out text)) {
				return "";
			}
			return pchKey == "name" ? text[0] : pchKey == "desc" ? text[1] : "";
		}
	}

	public static class Packsize
	{
		// There is no native library whose struct packing could differ.
		public static bool Test()
		{
			return true;
		}
	}

	public static class DllCheck
	{
		// There are no native binaries whose version could differ.
		public static bool Test()
		{
			return true;
		}
	}
}
