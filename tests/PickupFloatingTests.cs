/*
 * Runs a floating pickup for 30 frames of 0.1 s and checks each one: yaw grows 18 a frame from a
 * start within ±90, x and z stay put, and height steps 0.05, held within ±0.15 and turning back at
 * each bound.
 */
using System;
using UnityEngine;
using Xunit;

// The engine's state is static and shared: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PickupFloatingTests
{
	[Fact]
	public void TurnsAboutYAndBobsBetweenTheBoundsKeepingXAndZ()
	{
		GameObject pickup = new GameObject("Pickup");
		pickup.transform.localPosition = new Vector3(2f, 0f, 3f);
		pickup.AddComponent<PickupFloating>();
		float yaw = pickup.transform.eulerAngles.y;
		Assert.InRange(yaw, -90f, 90f);

		bool up = true, reachedTop = false, reachedBottom = false;
		float height = 0f;
		for (int frame = 1; frame <= 30; frame++)
		{
			Engine.RunFrame(0.1f);
			Vector3 position = pickup.transform.localPosition;
			Assert.Equal(yaw + 18f * frame, pickup.transform.eulerAngles.y, 3);
			Assert.Equal(2f, position.x);
			Assert.Equal(3f, position.z);
			Assert.InRange(position.y, -0.15f, 0.15f);
			// Frame 1 is skipped because the height before it is unknown; afterwards, rising from
			// 0.10 expects Min(0.15, 0.15), and only then does up flip.
			if (frame > 1) {
				Assert.Equal(up ? Math.Min(0.15f, height + 0.05f) : Math.Max(-0.15f, height - 0.05f), position.y, 4);
			}
			height = position.y;
			if (height == 0.15f) {
				up = false;
				reachedTop = true;
			} else if (height == -0.15f) {
				up = true;
				reachedBottom = true;
			}
		}
		Assert.True(reachedTop && reachedBottom);
		UnityEngine.Object.Destroy(pickup);
	}
}
