using System;
using System.IO;
using System.Text.RegularExpressions;
using Steamworks;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test runs in a working directory of its own, with the console captured as the log, and
/// destroys the manager it creates.
/// </summary>
public class SteamManagerTests : IDisposable
{
	private readonly string m_OldDirectory = Directory.GetCurrentDirectory();
	private readonly TextWriter m_OldOut = Console.Out;
	private readonly StringWriter m_Log = new StringWriter();
	private readonly string m_Directory = Directory.CreateTempSubdirectory().FullName;
	private SteamManager m_Manager;

	public SteamManagerTests()
	{
		Directory.SetCurrentDirectory(m_Directory);
		Console.SetOut(m_Log);
	}

	public void Dispose()
	{
		// m_Manager stays null if Instance was never read; destroying the manager's object ends
		// its Steam session, as the first test shows, so no session is carried into the next test.
		if (m_Manager != null) {
			UnityEngine.Object.Destroy(m_Manager.gameObject);
		}
		Console.SetOut(m_OldOut);
		Directory.SetCurrentDirectory(m_OldDirectory);
		Directory.Delete(m_Directory, true);
	}

	// Starts Steam for app 480, with LEVEL1 registered and LEVEL1HARD not.
	private SteamManager StartSteam()
	{
		File.WriteAllText("steam_appid.txt", "480\n");
		// Index 1 maps to LEVEL1HARD, which is left out here so that SetAchievement warns about
		// it.
		File.WriteAllText("steam_achievements.txt", "LEVEL1\tFirst level\tComplete first level of campaign\n");
		return m_Manager = SteamManager.Instance;
	}

	[Fact]
	public void InstanceStartsSteamOnceAndItsDestructionShutsSteamDown()
	{
		SteamManager manager = StartSteam();
		Assert.Equal("SteamManager", manager.gameObject.name);
		Assert.True(SteamManager.Initialized);

		SteamManager second = new GameObject("Second").AddComponent<SteamManager>();
		// The duplicate's object is destroyed while it is being added, so the object converts to
		// false and Instance still returns the first manager.
		Assert.False(second.gameObject);
		Assert.Same(manager, SteamManager.Instance);

		UnityEngine.Object.Destroy(manager.gameObject);
		// RunCallbacks reads SteamSession.Current, which throws once Shutdown has cleared the
		// session.
		Assert.Throws<InvalidOperationException>(() => SteamAPI.RunCallbacks());
	}

	[Fact]
	public void WithoutAnAppIdInitFailsAndNoSteamCallIsMade()
	{
		m_Manager = SteamManager.Instance;
		Assert.False(SteamManager.Initialized);
		Assert.Contains("Error: [Steamworks.NET] SteamAPI_Init() failed.", m_Log.ToString());

		// Steam's calls throw while it is not started.
		m_Manager.GetAchievement(0);
		Engine.RunFrame(0.1f);
		UnityEngine.Object.Destroy(m_Manager.gameObject);
	}

	[Fact]
	public void SteamWarningsAreLoggedAsWarnings()
	{
		StartSteam().GetAchievement(1);
		Assert.Contains("Warning: SetAchievement: 'LEVEL1HARD' is not an achievement of app 480", m_Log.ToString());
	}

	[Fact]
	public void GetAchievementSetsTheApiNameInSteamOnce()
	{
		SteamManager manager = StartSteam();
		manager.GetAchievement(0);
		// The repeated call must not unlock again: the single log line after the frame shows that
		// one stored callback was queued.
		manager.GetAchievement(0);
		bool achieved;
		Assert.True(SteamUserStats.GetAchievement("LEVEL1", out achieved));
		Assert.True(achieved);

		Engine.RunFrame(0.1f);
		Assert.Single(Regex.Matches(m_Log.ToString(), "Achievement 'LEVEL1' unlocked!"));
	}

	[Fact]
	public void StoredUnlockIsLoggedAndEveryAchievementRefreshed()
	{
		StartSteam().GetAchievement(0);
		Engine.RunFrame(0.1f);

		string log = m_Log.ToString();
		Assert.Contains("Achievement 'LEVEL1' unlocked!", log);
		// The refresh looks up every achievement; the lookup fails only for the unregistered
		// LEVEL1HARD, so LEVEL1 gets no failure line.
		Assert.Contains("Warning: SteamUserStats.GetAchievement failed for Achievement LEVEL1HARD\nIs it registered", log);
		Assert.DoesNotContain("Achievement LEVEL1\n", log);
	}
}
