/*
 * Places multiplayer AI traffic the same way on every client and moves it in a loop around the
 * player. Start seeds Random from the shared game data and packs each AI car into a slot of the
 * shortest of four lanes. The longest lane sets the loop length. Each frame, a car moves with game
 * time and sways inside its slot along a sine curve. It is then shifted by whole loops to stay
 * ahead of the player, and its lane rotates each loop.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiPlayerTrafficController: TrafficController
{
	/// <summary>
	/// Length of one traffic loop, equal to the longest lane's filled length.
	/// </summary>
	float totalLength;
	float globalSpeed;
	public List<AIController> aiControllers;
	public GameObject aiPrefab;
	float[] laneLengths;
	float levelOffset;

	void Start ()
	{
		// The shared seed gives every client the same gaps and offsets. The old seed is put back
		// afterwards so other random use is not affected.
		int tempSeed = UnityEngine.Random.seed;
		UnityEngine.Random.seed = MultiplayerConnection.GameData.Seed;
		laneLengths = new float[4];
		for (int i = 0; i < aiControllers.Count; i++) {
			AIController ai = aiControllers [i];
			positionAICar (ai,i);
		}

		totalLength = laneLengths [longestLengthLane ()];
		UnityEngine.Random.seed = tempSeed;
		globalSpeed = MultiplayerConnection.GameData.Speed * 50f;
	}

	void positionAICar (AIController ai, int index)
	{
		int lane = shortestLengthLane ();
		// At speed 1 with halfLength 2, the gap is between 4+40+40 = 84 and 84+40+100 = 224.
		float minFollowGap = ai.halfLength * 2f + 40f + 40f * MultiplayerConnection.GameData.Speed;
		float maxFollowGap = minFollowGap + 40f + 100f * MultiplayerConnection.GameData.Speed;

		float randomGap = UnityEngine.Random.Range (minFollowGap, maxFollowGap);
		ai.currentLaneIndex = lane;
		ai.trafficController = this;

		ai.multiplayerIndex = index;
		ai.setup ();
		ai.isActive = true;

		ai.multiplayerSinOffset = UnityEngine.Random.Range (0f, 40f);
		// The car's slot spans this gap, inset by half its length at both ends, so cars in one
		// lane cannot overlap.
		ai.multiplayerPositionMin = laneLengths [lane] + ai.halfLength;
		ai.multiplayerPositionMax = laneLengths [lane] + randomGap - ai.halfLength;
		ai.multiplayerXOffset = ai.level>2 ? UnityEngine.Random.Range (-0.4f, 0.4f) : 0f;

		laneLengths [lane] += randomGap;
	}

	int shortestLengthLane ()
	{
		int lane = 0;
		float minLength = 1000000f;
		for (int i = 0; i < 4; i++) {
			if (minLength > laneLengths [i]) {
				minLength = laneLengths [i];
				lane = i;
			}
		}
		return lane;
	}

	int longestLengthLane ()
	{
		int lane = 0;
		float maxLength = 0f;
		for (int i = 0; i < 4; i++) {
			if (maxLength < laneLengths [i]) {
				maxLength = laneLengths [i];
				lane = i;
			}
		}
		return lane;
	}

	float sinPosition (AIController ai)
	{
		// The sine term is mapped to 0..1 and scaled into the slot. The 0.1 factor gives a period
		// of about 62.8 game-time units.
		return ((Mathf.Sin ((GameController.gameTime + ai.multiplayerSinOffset) * 0.1f) + 1f) / 2f) * (ai.multiplayerPositionMax - ai.multiplayerPositionMin) + ai.multiplayerPositionMin;
	}

	public override void moveTraffic(float offset){
		// Offsets are added up and subtracted from every car's position in Update.
		levelOffset -= offset;
	}

	public override void makeReusable (AIController ai)
	{
		ai.isCrashed = false;
		// Clearing the crashed offsets lets the car move again on every loop.
		ai.multiplayerCrashedOffsets = new List<int>();
		ai.isColliderEnabled = true;
		ai.yRotation = 0f;
		ai.currentBlinkDuration = 0f;
		ai.totalBlinkDuration = 0f;
		ai.canGiveScore = true;
		ai.aiTransform.eulerAngles = new Vector3 (0f, 0f, 0f);
		for (int j = 0,length = ai.renderers.Length; j < length; j++) {
			ai.renderers [j].enabled = true;
		}
		ai.switchStops (false);
		ai.switchSignals (false);
	}

	void Update ()
	{
		float zOffset = GameController.gameTime * globalSpeed + levelOffset;
		float playerPosition = GameController.carController.getPosition ().z - 120;
		int currentOffset = 0;

		foreach (AIController ai in aiControllers) {
			float previousAIPosition = ai.aiTransform.position.z;
			float offsetAIZPosition = zOffset + sinPosition (ai);
			currentOffset = ai.multiplayerOffset;
			// Takes the fewest whole loops that put the car at or past playerPosition. The
			// resulting z lies between 120 behind the player and one loop length beyond that.
			ai.multiplayerOffset = Mathf.CeilToInt ((playerPosition - offsetAIZPosition) / totalLength);
			float zPosition = offsetAIZPosition + ai.multiplayerOffset * totalLength;

			float xPosition;
			// The double modulo keeps negative offsets in 0..3. An offset of -1 in lane 0 gives
			// (-1 % 4 + 4) % 4 = 3, the rightmost lane.
			switch (((ai.multiplayerOffset + ai.currentLaneIndex) % 4 + 4) % 4) {
			case 0:
				xPosition = -4.5f;
				break;
			case 1:
				xPosition = -1.45f;
				break;
			case 2:
				xPosition = 1.45f;
				break;
			default:
				xPosition = 4.5f;
				break;
			}
			xPosition += ai.multiplayerXOffset;

			// A car stays frozen where it is on a loop where it crashed, and moves again on the
			// next loop.
			if(!ai.multiplayerCrashedOffsets.Contains(ai.multiplayerOffset)){
				// On entering a new loop, a crashed car is restored, and a car that did not crash
				// can score again.
				if ((ai.multiplayerOffset != currentOffset)) {
					if (ai.isCrashed) {
						makeReusable (ai);
					}else{
						ai.canGiveScore = true;
					}
				}
				ai.aiTransform.position = new Vector3 (xPosition, 0f, zPosition);
				// The speed comes from the distance moved this frame and is divided by a constant
				// 0.52.
				ai.speed = (zPosition - previousAIPosition) / Time.deltaTime / 0.52f;
			}
		}
	}
}
