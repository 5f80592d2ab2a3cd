/*
 * Keeps one persistent Steamworks.NET session for the game and uses it to unlock achievements. The
 * first SteamManager to wake becomes the shared instance (Instance creates one on demand). It
 * survives scene loads, checks the native binaries, relaunches through Steam when required and
 * calls SteamAPI.Init, while later copies destroy themselves. Once initialized, OnEnable registers
 * a warning hook and the achievement-stored callback, Update pumps SteamAPI.RunCallbacks each
 * frame, and OnDestroy on the shared instance shuts the API down. GetAchievement marks an entry of
 * m_Achievements by array position and uploads it, and the stored callback later refreshes every
 * entry's flag and display text from Steam.
 */
using UnityEngine;
using Steamworks;

class SteamManager : MonoBehaviour {
	/// <summary>
	/// The one live manager: set by the first Awake, or by OnEnable if it is empty, and cleared
	/// only by that same object's OnDestroy.
	/// </summary>
	private static SteamManager s_instance;
	
	/// <summary>
	/// True only after SteamAPI.Init succeeded on this object; every method that touches Steam
	/// checks it first, so a failed or duplicate instance does nothing.
	/// </summary>
	private bool m_bInitialized = false;
	
	/// <summary>
	/// Held in a field so the delegate handed to native code stays referenced and is not
	/// garbage-collected while Steam may still call it.
	/// </summary>
	SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;
	
	/// <summary>
	/// Kept for the manager's lifetime so the UserAchievementStored_t registration stays
	/// referenced; created once in OnEnable.
	/// </summary>
	protected Callback<UserAchievementStored_t> m_UserAchievementStored;


	
	public static SteamManager Instance {
		get {
			// When no manager exists, AddComponent runs Awake at once, which assigns s_instance,
			// so the new component is returned as the shared one. Reading Instance or Initialized
			// can therefore create the manager and start Steam.
			return s_instance ?? (new GameObject("SteamManager")).AddComponent<SteamManager>();
		}
	}

	public static bool Initialized {
		get {
			// False both when Init failed and when Awake returned early for a Steam relaunch or a
			// missing library.
			return Instance.m_bInitialized;
		}
	}
	
	/// <summary>
	/// Static so it can be wrapped in the warning hook delegate; the severity argument is not used
	/// and every message is logged as a warning.
	/// </summary>
	static void SteamAPIDebugTextHook(int nSeverity, System.Text.StringBuilder pchDebugText) {
		Debug.LogWarning(pchDebugText);
	}

	private void Awake() 
	{
		// A second copy removes its own GameObject. Destroy is deferred, so its OnEnable still
		// runs but returns early because its m_bInitialized is false, and its OnDestroy sees
		// s_instance != this and leaves Steam running.
		if (s_instance != null) {
			Destroy(gameObject);
			return;
		}
		s_instance = this;
		// Keeps the manager across scene loads; if it were destroyed with a scene, OnDestroy would
		// shut Steam down.
		DontDestroyOnLoad(gameObject);

		// These binary checks only log; startup continues even when they fail.
		if (!Packsize.Test())
		{
			Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
		}
		
		if (!DllCheck.Test()) 
		{
			Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
		}

		try
		{
			// A true result means the game should exit so Steam can start it again; the manager
			// stays uninitialized.
			if (SteamAPI.RestartAppIfNecessary(AppId_t.Invalid))
			{
				Application.Quit();
				return;
			}
		}
		catch (System.DllNotFoundException e)
		{
			// Thrown when the native steam_api library cannot be loaded; the game quits instead of
			// running without Steam.
			Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);
			Application.Quit();
			return;
		}

		// This flag gates the rest of the class: OnEnable registrations, per-frame callback
		// pumping, achievement calls and Shutdown all depend on it.
		m_bInitialized = SteamAPI.Init();
		if (!m_bInitialized)
		{
			Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);
			return;
		}	
	}

	/// <summary>
	/// Runs after Awake on the same object, so m_bInitialized is already known here. The null
	/// checks make re-enabling the component register the hook and the callback only once.
	/// </summary>
	private void OnEnable() 
	{
		// If the static reference is empty when this runs, this object takes it over.
		if (s_instance == null) {
			s_instance = this;
		}
		
		if (!m_bInitialized) {
			return;
		}
		
		if (m_SteamAPIWarningMessageHook == null) {
			m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
			SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
		}
		
		if (m_UserAchievementStored == null) {
			// The game ID is captured before the callback is created so OnAchievementStored can
			// filter incoming results by it.
			m_GameID = new CGameID(SteamUtils.GetAppID());
			m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
		}
	}

	private void OnDestroy() 
	{ 
		// Only the shared instance tears down Steam; a destroyed duplicate must not end the
		// session the shared one is using.
		if (s_instance != this) {
			return;
		}
		
		// Cleared before the Init check, so a later Instance read creates a fresh manager even if
		// this one never initialized.
		s_instance = null;

		if (!m_bInitialized) {
			return;
		}

		// Reached only when Init succeeded, so each successful SteamAPI.Init is paired with one
		// Shutdown.
		SteamAPI.Shutdown();
	}

	private void Update() 
	{
		if (!m_bInitialized) {
			return;
		}

		// Dispatches pending Steam results on the main thread; without this call
		// OnAchievementStored never runs.
		SteamAPI.RunCallbacks();
	}


	/// <summary>
	/// Unlocks the entry at position achive in m_Achievements, so the argument is a position in
	/// that array; a value outside 0..Length-1 throws IndexOutOfRangeException. Does nothing before
	/// Init succeeds.
	/// </summary>
	public void GetAchievement(int achive)
	{
		if (!m_bInitialized) {
			return;
		}


		// Already set.
		if (m_Achievements[achive].m_bAchieved)
		{
			return;
		}

		// The local flag is set before Steam confirms, so a second call for the same position
		// returns early and nothing is resent; OnAchievementStored later overwrites the flag with
		// Steam's value.
		m_Achievements[achive].m_bAchieved = true;
		
		// Store stats in the Steam database.
		SteamUserStats.SetAchievement(m_Achievements[achive].m_eAchievementID.ToString());
		// SetAchievement above names the achievement by the enum member's name, e.g.
		// Achievement.LEVEL1 becomes "LEVEL1", so that must match the API name registered with
		// Steam. StoreStats then sends the change, and its result comes back later through
		// RunCallbacks.
		SteamUserStats.StoreStats();
	}

	/// <summary>
	/// Handles Steam's report that an achievement was stored, then rebuilds every entry of
	/// m_Achievements from Steam's own data.
	/// </summary>
	private void OnAchievementStored(UserAchievementStored_t pCallback) 
	{
		// We may get callbacks for other games' stats arriving, ignore them
		if ((ulong)m_GameID == pCallback.m_nGameID)
		{
			// A maximum progress of 0 marks a full unlock; any other value is a progress report
			// with current and maximum counts.
			if (0 == pCallback.m_nMaxProgress)
			{
				Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
			}
			else
			{
				Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
			}
			// Each element is an Achievement_t reference, so writing its fields inside foreach,
			// including through out, changes the objects held by the array; if Achievement_t were
			// a struct this would not compile.
			foreach (Achievement_t achievement in m_Achievements)
			{
				// An out argument is always assigned, so m_bAchieved takes whatever Steam writes
				// even when ret is false.
				bool ret = SteamUserStats.GetAchievement(achievement.m_eAchievementID.ToString (), out achievement.m_bAchieved);
				if (ret)
				{
					// On success the display text from Steam replaces the strings given in the
					// constructor.
					achievement.m_strName = SteamUserStats.GetAchievementDisplayAttribute(achievement.m_eAchievementID.ToString (), "name");
					achievement.m_strDescription = SteamUserStats.GetAchievementDisplayAttribute(achievement.m_eAchievementID.ToString (), "desc");
				}
				else
				{
					// On failure the name and description keep their constructor values and only a
					// warning is logged.
					Debug.LogWarning("SteamUserStats.GetAchievement failed for Achievement " + achievement.m_eAchievementID + "\nIs it registered in the Steam Partner site?");
				}
			}
		}
	}
	
	/// <summary>
	/// Filled from SteamUtils.GetAppID in OnEnable and compared, as a ulong, with each callback's
	/// m_nGameID.
	/// </summary>
	private CGameID m_GameID;
	
	/// <summary>
	/// GetAchievement indexes this array by position, so order is part of the contract: index 0 is
	/// LEVEL1, 1 is LEVEL1HARD, 3 is LEVEL2. Inserting or reordering entries changes which
	/// achievement an existing index unlocks; appending at the end keeps existing positions valid.
	/// </summary>
	private Achievement_t[] m_Achievements = new Achievement_t[]{
		new Achievement_t(Achievement.LEVEL1, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.LEVEL1HARD, "First level hard", "Complete first level on hard difficulty"),
		new Achievement_t(Achievement.LEVEL1EXTREME, "First level extreme", "Complete first level on extreme difficulty"),
		new Achievement_t(Achievement.LEVEL2, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.LEVEL2HARD, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.LEVEL2EXTREME, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.LEVEL3, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.LEVEL3HARD, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.LEVEL3EXTREME, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.LEVEL4, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.LEVEL4HARD, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.LEVEL4EXTREME, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.LEVEL5, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.LEVEL5HARD, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.LEVEL5EXTREME, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET1, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET2, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET3, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET4, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET5, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET6, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET7, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET8, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET9, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET10, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET11, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET12, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET13, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET14, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET15, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET16, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET17, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET18, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET19, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET20, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET21, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET22, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET23, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.ALLSECRETS1, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.ALLSECRETS2, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.ALLSECRETS3, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.ALLSECRETS4, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.ALLSECRETS5, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.ALLENEMIES1, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.ALLENEMIES2, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.ALLENEMIES3, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.ALLENEMIES4, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.ALLENEMIES5, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.WAVE2_1, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.WAVE3_1, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.WAVE2_2, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.WAVE5_2, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.WAVE1_3, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.WAVE2_3, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.WAVE3_3, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.WAVE1_4, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.WAVE3_5, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.ELEMENTALBOSS, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SHOTGUN, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.DYNAMITE, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.MP40, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.GRENADEL, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.MAXHP, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.MAXARMOR, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.MAXSPEED, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.MAXAMMO, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.MAXMAGIC, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL1, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL3, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL6, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL10, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL12, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL15, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL17, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL20, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL22, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL25, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL27, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL30, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL32, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL34, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL36, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL38, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL40, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL41, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL42, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL43, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL44, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL45, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL46, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL47, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL48, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL49, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SURVIVAL50, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.RANK1, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.RANK2, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.RANK3, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.RANK4, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.RANK5, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.RANK6, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.RANK7, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.RANK8, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.BIGBOOM, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.DOUBLESHOTGUN, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET24, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET25, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET26, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET27, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET28, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.ALLENEMIES6, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.ALLSECRETS6, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.LEVEL6, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.LEVEL6HARD, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.LEVEL6EXTREME, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.BOSSFUHRER, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.ENERGYBLASTS, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET29, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET30, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET31, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET32, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.ALLENEMIES7, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.ALLSECRETS7, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.LEVEL7, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.LEVEL7HARD, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.LEVEL7EXTREME, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET33, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET34, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET35, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.SECRET36, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.ALLENEMIES8, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.ALLSECRETS8, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.LEVEL8, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.LEVEL8HARD, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.LEVEL8EXTREME, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.GAME, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.GAMEHARD, "First level", "Complete first level of campaign"),
		new Achievement_t(Achievement.GAMEEXTREME, "First level", "Complete first level of campaign"),
	};
}

/// <summary>
/// One achievement's Steam identifier, display text and unlocked state, as held in
/// SteamManager.m_Achievements.
/// </summary>
class Achievement_t
{
	/// <summary>
	/// Its enum member name, obtained through ToString, is the key passed to every SteamUserStats
	/// call.
	/// </summary>
	public Achievement m_eAchievementID;
	public string m_strName;
	public string m_strDescription;
	/// <summary>
	/// Starts false, is set by GetAchievement before Steam confirms, and is overwritten from Steam
	/// in OnAchievementStored.
	/// </summary>
	public bool m_bAchieved;

	/// <summary>
	/// Creates an Achievement. You must also mirror the data provided here in https://partner.steamgames.com/apps/achievements/yourappid
	/// </summary>
	/// <param name="achievementID">The "API Name Progress Stat" used to uniquely identify the achievement.</param>
	/// <param name="name">The "Display Name" that will be shown to players in game and on the Steam Community.</param>
	/// <param name="desc">The "Description" that will be shown to players in game and on the Steam Community.</param>
	public Achievement_t (Achievement achievementID, string name, string desc)
	{
		m_eAchievementID = achievementID;
		m_strName = name;
		m_strDescription = desc;
		m_bAchieved = false;
	}
}
