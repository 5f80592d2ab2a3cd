// The example start: does the engine's part for the two scripts. Usage: dotnet run -- FRAMES INDEX...
// It creates a floating pickup, starts Steam through SteamManager, unlocks the achievements at each
// INDEX of m_Achievements, runs FRAMES frames of 0.1 s and then destroys the SteamManager.
using System;
using System.Globalization;
using UnityEngine;

if (args.Length == 0) {
	Console.WriteLine("usage: dotnet run -- FRAMES INDEX...");
	return 1;
}

GameObject pickup = new GameObject("Pickup");
pickup.AddComponent<PickupFloating>();

SteamManager steam = SteamManager.Instance;
Console.WriteLine("Initialized: " + SteamManager.Initialized);
for (int i = 1; i < args.Length; i++)
{
	SteamManager.Instance.GetAchievement(int.Parse(args[i]));
}

int frames = int.Parse(args[0]);
for (int frame = 1; frame <= frames; frame++)
{
	Engine.RunFrame(0.1f);
	Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "frame {0}: height {1:0.000}, yaw {2:0.0}",
		frame, pickup.transform.localPosition.y, pickup.transform.eulerAngles.y));
}

UnityEngine.Object.Destroy(steam.gameObject);
return 0;
