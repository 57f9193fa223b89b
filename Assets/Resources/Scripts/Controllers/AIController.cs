/*
 * Drives one traffic, racer or police car along a lane-based road. Each frame it picks a target
 * speed from the car ahead and the player, may start an eased sideways move into a neighbouring
 * lane, turns speed into forward movement, and tests its footprint against the player's car to
 * report contacts. A TrafficController supplies the car ahead, lane occupancy checks and
 * recycling, while GameController.carController supplies the player's position, lane and speed.
 * setup must run before setProperties, which derives rates and top speed from action mode,
 * difficulty, traffic speed and mobility. Update and LateUpdate act only while isActive is set,
 * and resetAI parks the car so it can be reused.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Per-car behaviour component, recycled through TrafficController rather than destroyed.
/// </summary>
public class AIController : MonoBehaviour
{
	/// <summary>
	/// Above 2, lane targets get a small random sideways offset so cars do not sit exactly on lane
	/// centres.
	/// </summary>
	public int level = 1;
	
	public AIType type;
	public AudioType hornType;
	
	/// <summary>
	/// Converts speed units into world units per second: speed 100 moves the car 100 * 0.4 = 40
	/// units per second.
	/// </summary>
	private const float speedFactor = 0.4f;
	
	public float minSpeed;
	public float maxSpeed;
	/// <summary>
	/// Multiplies the normalised sideways swing to give the body roll angle during action-mode lane
	/// changes.
	/// </summary>
	public float skidAngle;
	/// <summary>
	/// Half extents are used for the collision rect, the gap to the car ahead and the near-pass
	/// test.
	/// </summary>
	public float halfLength;
	public float halfWidth;
	/// <summary>
	/// Both rates are scaled by 100 in setProperties, so the default 0.5 becomes 50 speed units per
	/// second.
	/// </summary>
	public float accelerationRate = 0.5f;
	public float brakeRate = 1f;
	
	public Transform shadowTransform;
	public Transform[] bodyObjs;
	/// <summary>
	/// Visibility of the first tire decides whether any tire is spun.
	/// </summary>
	public Transform[] tireTransforms;
	
	/// <summary>
	/// Toggled on and off for the crash flash; changeColor also reads the first three entries.
	/// </summary>
	public MeshRenderer[] renderers;
	public Renderer blinkerLeft;
	public Renderer blinkerRight;
	public GameObject sirenLights;
	/// <summary>
	/// Entry 0 is handled specially in switchStops through a shader value; the others are simply
	/// shown or hidden.
	/// </summary>
	public GameObject[] stopLights;
	public GameObject[] farLights;
	public GameObject[] farFlares;
	public TrailRenderer[] trails;
	/// <summary>
	/// Destroyed in setup unless the weather is Night.
	/// </summary>
	public BoxCollider collider;
	
	public Color[] availableColors;
	
	[System.NonSerialized]
	public Transform aiTransform;
	
	[System.NonSerialized]
	public bool isSameDirection = true;
	
	/// <summary>
	/// When false, checkCollisions reports no overlap and ends any current contact.
	/// </summary>
	[System.NonSerialized]
	public bool isColliderEnabled = true;
	
	/// <summary>
	/// Cleared the first time the car enters the near-pass window, so each car scores at most once
	/// per activation.
	/// </summary>
	[System.NonSerialized]
	public bool canGiveScore = true;
	
	/// <summary>
	/// Lane the car's x position currently falls in, recomputed after every move.
	/// </summary>
	[System.NonSerialized]
	public int currentLaneIndex;
	
	[System.NonSerialized]
	public int targetLaneIndex;
	
	/// <summary>
	/// The x endpoints of the current eased lane move.
	/// </summary>
	[System.NonSerialized]
	public float nextLanePosition;
	
	[System.NonSerialized]
	public float previousLanePosition;
	
	[System.NonSerialized]
	public TrafficController trafficController;
	
	[System.NonSerialized]
	public bool isActive;
	
	/// <summary>
	/// Yaw rate and sideways drift used by crashSimulation.
	/// </summary>
	[System.NonSerialized]
	public float yRotation;
	
	/// <summary>
	/// Timers for the crash flash: the first restarts every 0.1 s toggle, the second counts up to
	/// invulnerableDuration.
	/// </summary>
	[System.NonSerialized]
	public float currentBlinkDuration;
	
	[System.NonSerialized]
	public float totalBlinkDuration;
	
	/// <summary>
	/// Multiplies maxSpeed for normal traffic and divides speed when lane-change durations are
	/// computed.
	/// </summary>
	[System.NonSerialized]
	public float trafficSpeed;
	
	/// <summary>
	/// Used as a probability in willChangeLane and to shorten the lane-change cooldown in
	/// changeLane.
	/// </summary>
	[System.NonSerialized]
	public float trafficMobility;
	
	/// <summary>
	/// Added to the z position in getDistance to give the total distance travelled.
	/// </summary>
	[System.NonSerialized]
	public float totalDistance;
	
	[System.NonSerialized]
	public bool actionMode;
	
	[System.NonSerialized]
	public float actionDifficulty;
	
	[System.NonSerialized]
	public float raceDistance;
	
	/// <summary>
	/// Upper clamp for targetSpeed; set by setProperties from the mode and difficulty.
	/// </summary>
	[System.NonSerialized]
	public float topSpeed;
	
	/// <summary>
	/// Speed the car eases toward each frame; speed itself moves toward it at the acceleration or
	/// braking rate.
	/// </summary>
	[System.NonSerialized]
	public float targetSpeed;
	private float _speed;
	private float accelerationSpeed;
	private float brakeSpeed;
	
	private Transform playerTransform;
	private CarController carController;
	private bool _canBlink;
	
	//vars for collision
	private float singleblinkDuration = 0.1f;
	private float invulnerableDuration = 1f; // how long this car is invulnerable after it is hit
	
	private bool _isCrashed;
	
	private AIController frontCar;
	private Transform bodyContainer;
	
	private AudioSource engineAudio;
	
	private float blinkerDuration = 0.15f; // how long the blinker will be on in one cycle
	private float signalsBeginTime;			//when the blinkers started to blink
	private float laneChangeMovementBeginTime; //when the lane switch started
	private float lastLaneChangeTime;		//the time of last lane switch
	private float stopLightTime;
	private bool isPlayerFront;
	private bool isSwitchingLane;
	/// <summary>
	/// Set by checkFrontCar when it needs a hard slow-down; it doubles the braking rate in Update.
	/// </summary>
	private bool emergencyBrake;
	
	//duration of each lane switching
	private float laneChangeDuration = 3f;
	/// <summary>
	/// Starts true so the switchStops(false) call in setup actually turns the lights off.
	/// </summary>
	private bool stopLightState = true;
	/// <summary>
	/// True outside Day; then stopLights[0] stays visible and only its shader value changes.
	/// </summary>
	private bool lightState = true;
	
	/// <summary>
	/// Seconds spent failing to find a lane; checkFrontCar uses it to alternate keeping top speed
	/// and trying to change lane.
	/// </summary>
	private float laneChangeTryTime;
	/// <summary>
	/// Simulated gearbox for action mode: gear 1 to 5, with RPM kept between gear / 10 and 1.
	/// </summary>
	private float currentGear = 1f;
	private float engineRPM = 0.1f;
	
	/// <summary>
	/// Cached random rolls so lane-change decisions stay stable for a second instead of flickering
	/// every frame.
	/// </summary>
	private bool mobilityResult1;
	private bool mobilityResult2;
	private float lastMobilityCalculation;
	
	//multiplayer vars
	[HideInInspector]
	public int multiplayerIndex;
	[HideInInspector]
	public float multiplayerPositionMin;
	[HideInInspector]
	public float multiplayerPositionMax;
	[HideInInspector]
	public float multiplayerSinOffset;
	/// <summary>
	/// Recorded into multiplayerCrashedOffsets when the car crashes in a multiplayer game.
	/// </summary>
	[HideInInspector]
	public int multiplayerOffset;
	[HideInInspector]
	public float multiplayerXOffset;
	[HideInInspector]
	public List<int> multiplayerCrashedOffsets = new List<int>();
	
	//synchronization variables
	[System.NonSerialized]
	public float positionZ;
	private float positionX;
	
	/// <summary>
	/// Nose pitch in degrees applied to the body while accelerating in action mode.
	/// </summary>
	private float accelerationAngle;
	private float velocityX;
	
	private float playerPositionZ;
	/// <summary>
	/// Signed z gap to the player plus halfLength; positive values mean this car is ahead.
	/// </summary>
	private float distanceToPlayer;
	private AnimationCurve roadCurve;
	
	private float totalRoadLenght;
	
	private float laneWidth;
	
	/// <summary>
	/// Contact side from the previous LateUpdate, so the player gets one Enter, then Stay calls,
	/// then one Exit.
	/// </summary>
	private CollisionType lastCollision = CollisionType.NONE;
	
	public float speed {
		get { return this._speed; }
		set { this._speed = value; }
	}
	
	/// <summary>
	/// Setting true records the crash time for the hazard-light blinking and, in multiplayer,
	/// stores this car's offset.
	/// </summary>
	public bool isCrashed {
		get { return this._isCrashed; }
		set {
			this._isCrashed = value;
			if(value) {
				this.signalsBeginTime = Time.time;
				if(ApplicationController.currentGameType == GameType.Multiplayer) {
					this.multiplayerCrashedOffsets.Add(this.multiplayerOffset);
				}
			}
		}
	}
	/// <summary>
	/// Caches the player's car and transforms, applies the weather to lights and colliders, and
	/// reads road data. It must run before setProperties, which uses aiTransform.
	/// </summary>
	public void setup() {
		this.carController = GameController.carController;
		this.playerTransform = this.carController.carTransform;
		this.aiTransform = this.transform;
		
		// Prefers a child named body as the part that tilts and follows the road, falling back to
		// the first body object.
		if(this.aiTransform.FindChild("body") != null) {
			this.bodyContainer = this.aiTransform.FindChild("body").transform;
		}
		else {
			this.bodyContainer = this.bodyObjs[0];
		}
		this.engineAudio = this.audio;
		// Applies the current effects volume at once; later changes arrive through the event
		// hooked in OnEnable.
		this.volumeChanged(DataController.instance.sfxVolume);
		
		foreach(GameObject go in this.farLights) {
			go.SetActive(ApplicationController.currentWeatherType == WeatherType.Night);
		}
		if(ApplicationController.currentWeatherType != WeatherType.Night) {
			//we destroy the colliders
			Destroy(this.collider);
		}
		
		// Blinking needs both blinkers, so _canBlink guards every later blinker access.
		if(this.blinkerLeft != null && this.blinkerRight != null) {
			this.blinkerLeft.enabled = false;
			this.blinkerRight.enabled = false;
			this._canBlink = true;
		}
		
		for(int i = 0; i < this.farFlares.Length; i++) {
			this.farFlares[i].SetActive(false);
		}
		
		if(this.sirenLights != null) {
			this.sirenLights.SetActive(false);
		}
		
		// Lights count as on for every weather type except Day.
		this.lightState = ApplicationController.currentWeatherType != WeatherType.Day;
		this.stopLights[0].SetActive(this.lightState);
		this.switchStops(false);
		this.roadCurve = LevelController.instance.roadCurve;
		this.totalRoadLenght = LevelController.instance.levelLength;
		this.laneWidth = TrafficController.laneWidth;
		
		this.topSpeed = this.maxSpeed;
	}
	
	private void volumeChanged(float volume) {
		if(this.engineAudio != null) {
			this.engineAudio.volume = volume;
		}
	}
	/// <summary>
	/// Sets the direction and derives speeds for the current mode. Police in action mode with
	/// difficulty 0.6 get brakeRate * 1.1, acceleration 0.5 * 1.1 * 100 = 55, and start at maxSpeed
	/// * 0.8. Other action cars get topSpeed = minSpeed + (maxSpeed - minSpeed) * difficulty, so 60
	/// to 160 at 0.5 gives 110, and they keep their current speed. Normal traffic starts at a
	/// random speed between minSpeed * trafficSpeed and its top speed.
	/// </summary>
	public void setProperties(bool isSameDir) {
		this.isSameDirection = isSameDir;
		//switch direction
		if(isSameDir) {
			this.aiTransform.eulerAngles = new Vector3(0f, 0f, 0f);
			this.shadowTransform.localScale = Vector3.one;
			for(int i = 0; i < this.farFlares.Length; i++) {
				this.farFlares[i].SetActive(false);
			}
		}
		else {
			// Oncoming cars are turned 180 degrees and their shadow is mirrored; their far flares
			// are shown only at night.
			this.aiTransform.eulerAngles = new Vector3(0f, 180f, 0f);
			this.shadowTransform.localScale = new Vector3(-1f, 1f, 1f);
			if(ApplicationController.currentWeatherType == WeatherType.Night) {
				for(int i = 0; i < this.farFlares.Length; i++) {
					this.farFlares[i].SetActive(true);
				}
			}
		}
		
		if(actionMode) {
			if (this.type == AIType.POLICE) {
				//make the police AI use the action parameters
				this.brakeSpeed = this.brakeRate *(this.actionDifficulty + 0.5f);
				this.accelerationSpeed = this.accelerationRate * (this.actionDifficulty + 0.5f) * 100f;
				
				float tempSpeed = this.maxSpeed * (this.actionDifficulty * 0.5f + 0.5f);
				this.speed = tempSpeed;
				this.targetSpeed = tempSpeed;
				this.topSpeed = tempSpeed;
				this.sirenLights.SetActive(true);
			}
			else {
				
				this.brakeSpeed = this.brakeRate;
				this.accelerationSpeed = this.accelerationRate *(this.actionDifficulty * 0.5f + 0.5f) * 100f;
				
				//Make the AI settings for action mode
				this.topSpeed = this.minSpeed + (this.maxSpeed - this.minSpeed) * this.actionDifficulty;
				this.targetSpeed = this.speed;
			}
		}
		else {
			this.brakeSpeed = this.brakeRate;
			this.accelerationSpeed = this.accelerationRate * 100f;
			
			this.topSpeed = this.maxSpeed * this.trafficSpeed;
			
			// Low-mobility traffic is capped at speed 200.
			if(this.trafficMobility <= 0.4f) {
				this.topSpeed = Mathf.Clamp(this.topSpeed, 0f, 200f);
			}

			this.targetSpeed = Random.Range(this.minSpeed * this.trafficSpeed, this.topSpeed);
			this.speed = this.targetSpeed;
			
			if(this.type == AIType.POLICE) {
				this.sirenLights.SetActive(false);
			}
		}
		// Restarts the lane-change cycle for the new activation.
		this.laneChangeTryTime = 0f;
	}
	
	/// <summary>
	/// Index 1 is the easier roll: mobility 0.3 beats Random.Range(0.01, 1) about 30% of the time.
	/// Any other index uses the stricter roll, which can only pass when mobility is above 0.5;
	/// mobility 0.75 passes about half the time. Both rolls are redrawn at most once a second.
	/// </summary>
	private bool willChangeLane(int index) {
		if(Time.time - this.lastMobilityCalculation > 1f) {
			this.mobilityResult1 = this.trafficMobility > Random.Range(0.01f, 1f);
			this.mobilityResult2 = this.trafficMobility > Random.Range(0.5f, 1f);
			this.lastMobilityCalculation = Time.time;
		}
		return (index == 1) ? this.mobilityResult1 : this.mobilityResult2;
	}
	
	/// <summary>
	/// Draws a line forward as long as the given distance, at a height equal to the colour's blue
	/// value times 0.1, because the last assignment to shade wins.
	/// </summary>
	private void DrawDebugLines(Transform trans, float distanceToFrontCar, Color color) {
		Vector3 from = trans.position;
		Vector3 to = trans.position + trans.forward * distanceToFrontCar;
		float shade = 0.3f;
		shade = color.r * 0.1f;
		shade = color.g * 0.1f;
		shade = color.b * 0.1f;
		from.y = shade;
		to.y = shade;
		Debug.DrawLine(from, to, color);
	}
	
	/// <summary>
	/// Sets targetSpeed from the car ahead. Look-ahead distances grow with speed: at speed 150 the
	/// slow-down zone dist1 is 70 (105 in action mode) and the follow gap dist2 is 20 (10 in action
	/// mode); at speed 60 they fall to 45 and 10.
	/// </summary>
	private void checkFrontCar() {
		float distance;
		float frontCarSpeed;
		float distanceToFrontCar;
		float normalizedSpeed = Mathf.Clamp(this.speed / 150f, 0.5f, 2f);
		float dist1 = (normalizedSpeed * 50f + 20f) * ((this.actionMode) ? 1.5f : 1f);
		float dist2 = normalizedSpeed * 20f * ((this.actionMode) ? 0.5f : 1f);
		
		bool lane1Switch = this.willChangeLane(1);
		bool lane2Switch = this.willChangeLane(2);
		
		// Cleared every call, so a hard slow-down lasts only while its condition holds.
		this.emergencyBrake = false;
		
		// Action cars may always change lane. They keep top speed for the first 2 s of
		// laneChangeTryTime and then try a lane change every frame.
		if(this.actionMode) {
			lane1Switch = true;
			lane2Switch = true;
			
			//make only the racing AIs aggressive
			if(this.laneChangeTryTime < 2f) {
				targetSpeed = this.topSpeed;
			}
			else {
				//try to change lane
				this.handleLaneChange(0f, 0f);
			}
			
		}
		else {
			targetSpeed = this.topSpeed;
		}
		
		bool isFrontPolice;
		// The returned distance is treated as a z coordinate; oncoming cars measure the gap in the
		// negative z direction.
		if(this.trafficController.getNextCar(this, out distance, out frontCarSpeed, out isFrontPolice)) {
			if(this.isSameDirection) {
				distanceToFrontCar = distance - this.positionZ - this.halfLength;
			}
			else {
				distanceToFrontCar = this.positionZ - this.halfLength - distance;
			}
			// A police car ahead lifts the random mobility limits so this car tries to move aside.
			if(isFrontPolice) {
				lane1Switch = true;
				lane2Switch = true;
			}
			
			if(distanceToFrontCar < dist1) {
				// The follow gap grows with the closing speed: at speed 120 behind a car at 80,
				// dist2 increases by 40.
				float frontDist = Mathf.Clamp(this.speed - frontCarSpeed, 1f, 200f);
				dist2 += frontDist;
				if(this.actionMode) {
					dist2 *= 0.3f;
				}
				
				// Already overlapping: speed is cut at once to half the front car's speed, unless
				// the front car is faster or the overlap is deeper than 100.
				if(distanceToFrontCar <= 0) {
					//break!
					
					float emergencyTarget = frontCarSpeed * 0.5f;
					//set immediate speed
					if(frontCarSpeed <= this.speed && distanceToFrontCar > -100f) {
						this.targetSpeed = emergencyTarget;
						this.speed = this.targetSpeed;
						this.emergencyBrake = true;
					}
				}
				else if(distanceToFrontCar < 1f) {
					float emergencyTarget = frontCarSpeed * 0.9f;
					//set immediate speed
					if(frontCarSpeed <= this.speed && distanceToFrontCar > -100f && !this.handleLaneChange(frontCarSpeed, distanceToFrontCar)) {
						this.targetSpeed = emergencyTarget;
						this.speed = this.targetSpeed;
						this.emergencyBrake = true;
					}
				}
				//if not breaked, then do smaller steps
				else if(distanceToFrontCar < dist2) {
					//check if car can change lane
					if(lane2Switch && frontCarSpeed < this.topSpeed && this.handleLaneChange(frontCarSpeed, distanceToFrontCar)) {
						targetSpeed = this.topSpeed;
					}
					else {
						float lightBreakIntensity = frontCarSpeed * 0.9f;
						if(lightBreakIntensity <= this.speed) {
							targetSpeed = lightBreakIntensity;
							this.emergencyBrake = true;
						}
					}
					
				}
				//if not close to front cars, then
				else if(distanceToFrontCar > dist2 + 3f) {
					if(this.actionMode && lane2Switch && frontCarSpeed < this.topSpeed) {
						//try to change lane
						this.handleLaneChange(frontCarSpeed, distanceToFrontCar);
					}
				}
				//final adjustment before collison
				else if(lane1Switch && frontCarSpeed < this.topSpeed && this.handleLaneChange(frontCarSpeed, distanceToFrontCar)) {
					targetSpeed = this.topSpeed;
				}
				else if(this.actionMode && this.laneChangeTryTime >= 2f) {
					targetSpeed = this.speed * 0.8f;
				}
				else {
					//make the car reach the front car's speed
					targetSpeed = frontCarSpeed;
				}
			}
		}

		//Ai decides to switch lanes for safety
		if(this.type == AIType.POLICE) {
			// Runs while this police car is ahead of the player. In the player's lane it slows to
			// 60% of the player's speed; elsewhere it cuts into the player's lane at 50%, or
			// matches the player's speed within 40 units.
			if(this.actionMode && this.isPlayerFront) {
				if(this.currentLaneIndex == this.carController.currentLaneIndex) {
					targetSpeed = this.carController.currentSpeed * 0.6f;
				}
				else {
					if(this.distanceToPlayer > 10f) {
						if(this.forceLaneChange(this.carController.currentLaneIndex)) {
							targetSpeed = this.carController.currentSpeed * 0.5f;
						}
						else if(this.positionZ < this.playerPositionZ + 40f) {
							//this car will catch the player
							targetSpeed = this.carController.currentSpeed;
						}
						else {
							targetSpeed = this.carController.currentSpeed * 0.8f;
						}
					}
					
				}
			}
		}
		
		// The floor of 15 stops traffic from coming to a standstill behind slow cars.
		targetSpeed = Mathf.Clamp (targetSpeed, 15f, this.topSpeed);
	}
	
	/// <summary>
	/// Returns true only if changeLane accepts a new lane, and never while switching or driving the
	/// opposite way. In action mode lanes are scanned in a fixed order, and a farther lane is
	/// reached only when getAICarInArea returns true for the nearer one. A lane wins if its
	/// reported car is farther than any earlier candidate and either farther or faster than the
	/// current front car; later winners overwrite earlier ones. Normal traffic takes the last
	/// neighbouring lane whose reported distance beats the current gap.
	/// </summary>
	private bool handleLaneChange(float frontCarSpeed, float frontCarDistance) {
		//don't change lane if it's already doing it
		if(this.isSwitchingLane || !this.isSameDirection) {
			return false;
		}
		int newLane = -1;//new lane candidate
		int[] availableLanes = this.findLaneToSwitch();
		
		float tempFrontSpeed = 0;
		float tempFrontDistance = 0;
		
		float resultFrontSpeed = 0;
		float resultFrontDistance = 0;
		
		if(this.actionMode) {
			//action mode cars have special rules when changing
			if(this.currentLaneIndex == 0) {
				//check for the lane 1 traffic
				if(this.trafficController.getAICarInArea(1, this, out tempFrontSpeed, out tempFrontDistance)) {
					//found a car in right lane
					if(tempFrontDistance > resultFrontDistance) {
						resultFrontSpeed = tempFrontSpeed;
						resultFrontDistance = tempFrontDistance;
						
						if(resultFrontDistance > frontCarDistance || resultFrontSpeed > frontCarSpeed) {
							newLane = 1;
						}
					}
					//check for the lane 2 traffic
					if(this.trafficController.getAICarInArea(2, this, out tempFrontSpeed, out tempFrontDistance)) {
						//found a car in right lane
						if(tempFrontDistance > resultFrontDistance) {
							resultFrontSpeed = tempFrontSpeed;
							resultFrontDistance = tempFrontDistance;
							
							if(resultFrontDistance > frontCarDistance || resultFrontSpeed > frontCarSpeed) {
								newLane = 2;
							}
						}
						//check for the lane 3 traffic
						if(this.trafficController.getAICarInArea(3, this, out tempFrontSpeed, out tempFrontDistance)) {
							//found a car in right lane
							if(tempFrontDistance > resultFrontDistance) {
								resultFrontSpeed = tempFrontSpeed;
								resultFrontDistance = tempFrontDistance;
								
								if(resultFrontDistance > frontCarDistance || resultFrontSpeed > frontCarSpeed) {
									newLane = 3;
								}
							}
						}
					}
				}
			}
			else if(this.currentLaneIndex == 1) {
				//check for the lane 2 traffic
				if(this.trafficController.getAICarInArea(2, this, out tempFrontSpeed, out tempFrontDistance)) {
					//found a car in right lane
					if(tempFrontDistance > resultFrontDistance) {
						resultFrontSpeed = tempFrontSpeed;
						resultFrontDistance = tempFrontDistance;
						
						if(resultFrontDistance > frontCarDistance || resultFrontSpeed > frontCarSpeed) {
							newLane = 2;
						}
					}
					//check for the lane 3 traffic
					if(this.trafficController.getAICarInArea(3, this, out tempFrontSpeed, out tempFrontDistance)) {
						//found a car in right lane
						if(tempFrontDistance > resultFrontDistance) {
							resultFrontSpeed = tempFrontSpeed;
							resultFrontDistance = tempFrontDistance;
							
							if(resultFrontDistance > frontCarDistance || resultFrontSpeed > frontCarSpeed) {
								newLane = 3;
							}
						}
					}
				}
				//also check for the lane 0 traffic
				if(this.trafficController.getAICarInArea(0, this, out tempFrontSpeed, out tempFrontDistance)) {					//found a car in right lane
					if(tempFrontDistance > resultFrontDistance) {
						resultFrontSpeed = tempFrontSpeed;
						resultFrontDistance = tempFrontDistance;
						
						if(resultFrontDistance > frontCarDistance || resultFrontSpeed > frontCarSpeed) {
							newLane = 0;
						}
					}
				}
			}
			else if(this.currentLaneIndex == 2) {
				// Lane 1 is entered from lane 2 only on two-way roads.
				if(ApplicationController.currentLaneType == LaneType.Twoway) {
					//oposite lane is opened, check for the lane 1 traffic
					if(this.trafficController.getAICarInArea(1, this, out tempFrontSpeed, out tempFrontDistance)) {
					//found a car in right lane
						if(tempFrontDistance > resultFrontDistance) {
							resultFrontSpeed = tempFrontSpeed;
							resultFrontDistance = tempFrontDistance;
							
							if(resultFrontDistance > frontCarDistance || resultFrontSpeed > frontCarSpeed) {
								newLane = 1;
							}
						}
						//check for the lane 0 traffic
						if(this.trafficController.getAICarInArea(0, this, out tempFrontSpeed, out tempFrontDistance)) {					//found a car in right lane
							if(tempFrontDistance > resultFrontDistance) {
								resultFrontSpeed = tempFrontSpeed;
								resultFrontDistance = tempFrontDistance;
								
								if(resultFrontDistance > frontCarDistance || resultFrontSpeed > frontCarSpeed) {
									newLane = 0;
								}
							}
						}
					}
				}
				//also check for the lane 3 traffic
				if(this.trafficController.getAICarInArea(3, this, out tempFrontSpeed, out tempFrontDistance)) {					//found a car in right lane
					if(tempFrontDistance > resultFrontDistance) {
						resultFrontSpeed = tempFrontSpeed;
						resultFrontDistance = tempFrontDistance;
						
						if(resultFrontDistance > frontCarDistance || resultFrontSpeed > frontCarSpeed) {
							newLane = 3;
						}
					}
				}
			}
			else if(this.currentLaneIndex == 3) {
				//check for the lane 2 traffic
				if(this.trafficController.getAICarInArea(2, this, out tempFrontSpeed, out tempFrontDistance)) {
					//found a car in right lane
					if(tempFrontDistance > resultFrontDistance) {
						resultFrontSpeed = tempFrontSpeed;
						resultFrontDistance = tempFrontDistance;
						
						if(resultFrontDistance > frontCarDistance || resultFrontSpeed > frontCarSpeed) {
							newLane = 2;
						}
					}
					if(ApplicationController.currentLaneType == LaneType.Twoway) {
						//oposite lane is opened, check for the lane 1 traffic
						if(this.trafficController.getAICarInArea(1, this, out tempFrontSpeed, out tempFrontDistance)) {
						//found a car in right lane
							if(tempFrontDistance > resultFrontDistance) {
								resultFrontSpeed = tempFrontSpeed;
								resultFrontDistance = tempFrontDistance;
								
								if(resultFrontDistance > frontCarDistance || resultFrontSpeed > frontCarSpeed) {
									newLane = 1;
								}
							}
							//check for the lane 0 traffic
							if(this.trafficController.getAICarInArea(0, this, out tempFrontSpeed, out tempFrontDistance)) {					//found a car in right lane
								if(tempFrontDistance > resultFrontDistance) {
									resultFrontSpeed = tempFrontSpeed;
									resultFrontDistance = tempFrontDistance;
									
									if(resultFrontDistance > frontCarDistance || resultFrontSpeed > frontCarSpeed) {
										newLane = 0;
									}
								}
							}
						}
					}
				}
				
			}
		}
		else {
			for(int i = 0; i < availableLanes.Length; i++) {
				if(availableLanes[i] != this.currentLaneIndex && this.trafficController.getAICarInArea(availableLanes[i], this, out tempFrontSpeed, out tempFrontDistance)) {
					//found a car in right lane
					if(tempFrontDistance > frontCarDistance) {
						//found a lane
						newLane = availableLanes[i];
					}
				}
			}
		}
		
		if(newLane > -1) {
			this.laneChangeTryTime = 0f;
			return this.changeLane(newLane);
		}
		else {
			// Failed attempts add frame time; wrapping back to 0 after 4 s gives checkFrontCar a
			// repeating cycle of 2 s at top speed followed by 2 s of lane attempts.
			this.laneChangeTryTime += Time.deltaTime;
			if(this.laneChangeTryTime > 4f)
				this.laneChangeTryTime = 0f;
		}
		
		return false;
	}
	
	/// <summary>
	/// With -1, takes the first neighbouring lane for which getAICarInArea returns true. With a
	/// lane index, it changes straight to that lane only if it is a neighbour; otherwise it steps
	/// one lane toward it. For example, from lane 0 aiming at lane 2 it moves to lane 1.
	/// </summary>
	private bool forceLaneChange(int newLaneIndex = -1) {
		//don't change lane if it's already doing it
		if(this.isSwitchingLane || !this.isSameDirection) {
			return false;
		}
		
		int[] availableLanes = this.findLaneToSwitch();
		float tempFrontSpeed = 0;
		float tempFrontDistance = 0;
		
		for(int i = 0; i < availableLanes.Length; i++) {
			if(newLaneIndex == -1) {
				if(availableLanes[i] != this.currentLaneIndex && this.trafficController.getAICarInArea(availableLanes[i], this, out tempFrontSpeed, out tempFrontDistance)) {
					return this.changeLane(availableLanes[i]);
				}
			}
			else {
				if(availableLanes[i] == newLaneIndex && this.trafficController.getAICarInArea(newLaneIndex, this, out tempFrontSpeed, out tempFrontDistance)) {
					return this.changeLane(newLaneIndex);
				}
			}
		}
		
		if(newLaneIndex > -1) {
			//try to find a lane next to the desired lane
			int nextLaneIndex = newLaneIndex > this.currentLaneIndex ? this.currentLaneIndex + 1 : this.currentLaneIndex - 1;
			if(this.trafficController.getAICarInArea(nextLaneIndex, this, out tempFrontSpeed, out tempFrontDistance)) {
				return this.changeLane(nextLaneIndex);
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Outside action mode there is a cooldown of (1 - mobility) * 10 s since the last change, so
	/// mobility 0.7 allows one change every 3 s. Durations are clamped per mode. A racer at speed
	/// 300 with trafficSpeed 1 crossing two lanes takes clamp(1.5, 1, 2.5) * 2 = 3 s. Normal
	/// traffic at speed 150 takes 3 - 0.5 = 2.5 s.
	/// </summary>
	private bool changeLane(int newLaneIndex) {
		if(this.actionMode || (Time.time - this.lastLaneChangeTime > (1f - this.trafficMobility) * 10f)) {
			this.isSwitchingLane = true;
			this.lastLaneChangeTime = Time.time;
			this.laneChangeMovementBeginTime = Time.time;
			this.targetLaneIndex = newLaneIndex;
			this.previousLanePosition = this.aiTransform.position.x;
			this.nextLanePosition = TrafficController.lanePositions[newLaneIndex] + ((this.level > 2) ? Random.Range(-0.2f, 0.2f) : 0);
			
			if(this.type == AIType.RACER) {
				//long time for a race AI
				this.laneChangeDuration = Mathf.Clamp(this.speed / this.trafficSpeed / 200f, 1f, 2.5f) * Mathf.Abs(this.currentLaneIndex - this.targetLaneIndex);
			}
			else if(this.actionMode) {
				this.laneChangeDuration = Mathf.Clamp(this.speed / this.trafficSpeed / 100f, 1.5f, 3f) * Mathf.Abs(this.currentLaneIndex - this.targetLaneIndex);
			}
			else {
				this.laneChangeDuration = Mathf.Clamp(3f - this.speed / this.trafficSpeed / 300f, 1.5f, 3f);
			}
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Per frame: road-following and brake lights, then the speed decision and recycling (not in
	/// multiplayer), then crash handling, the player distance cache, movement and lane tracking
	/// (not in multiplayer), and finally the near-pass score.
	/// </summary>
	private void Update() {
		if(this.isActive) {
			this.setDrivingDinamics();
			
			if(ApplicationController.currentGameType != GameType.Multiplayer) {
				//check which cars should remain on the track
				if(this.actionMode) {
					//police cars have a limit in this mode because they should not follow cars forever
					if(GameController.gameStatus != GameStatus.STARTING) {
						this.checkFrontCar();
						
						if(ApplicationController.currentGameType == GameType.Racing) {
							//make AI slow
							if(this.aiTransform.position.z > this.playerTransform.position.z + 200f) {
								targetSpeed = this.topSpeed * 0.5f;
							}
						}
						
						if(this.type == AIType.POLICE) {
							if(this.aiTransform.position.z < this.playerTransform.position.z - 150f) {
								this.trafficController.makeReusable(this);
								return;
							}
						}
					}
				}
				else {
					this.checkFrontCar();
					// Normal traffic outside the window from 100 behind to 300 ahead of the player
					// is recycled; the return skips the rest of the frame.
					if(this.aiTransform.position.z < this.playerTransform.position.z - 100f || this.aiTransform.position.z > this.playerTransform.position.z + 300f) {
						this.trafficController.makeReusable(this);
						return;
					}
				}
			}
			//handle the crushing process here
			if(this.isCrashed && !this.actionMode) {
				if(this.speed > 0f) {
					this.speed = Mathf.Max(0, this.speed - Time.deltaTime * 20f);
				}
				
				if(ApplicationController.currentGameType == GameType.Multiplayer || this.speed < 5f || (this.aiTransform.position.x > 6f || this.aiTransform.position.x < -6f)) {
					
					if(this.currentBlinkDuration > this.singleblinkDuration) {
						for(int i = 0, renderCount = this.renderers.Length; i < renderCount; i++) {
							this.renderers[i].enabled = !this.renderers[i].enabled;
						}
						this.currentBlinkDuration = 0f;
					}
					
					this.currentBlinkDuration += Time.deltaTime;
					this.totalBlinkDuration += Time.deltaTime;
						
					if(this.totalBlinkDuration >= this.invulnerableDuration) {
						if(ApplicationController.currentGameType != GameType.Multiplayer) {
							this.trafficController.makeReusable(this);
						}
						if(this.lastCollision != CollisionType.NONE) {
							this.carController.AIColliderExit();
						}
					}
					return;
				}
				
				else {
					if(this._canBlink) {
						float currrentBlinkTime = Time.time - this.signalsBeginTime;
						if(currrentBlinkTime % (blinkerDuration * 2) < blinkerDuration) {
							this.blinkerLeft.enabled = true;
							this.blinkerRight.enabled = true;
						}
						else {
							this.blinkerLeft.enabled = false;
							this.blinkerRight.enabled = false;
						}
					}
				}
			}
			
			// Cached before the move, so these values describe the car at the start of the frame.
			this.positionZ = this.aiTransform.position.z;
			this.playerPositionZ = this.playerTransform.position.z;
			this.distanceToPlayer = this.positionZ - this.playerPositionZ + this.halfLength;
			this.isPlayerFront = this.positionZ > this.playerPositionZ + this.halfLength;
			
			if(ApplicationController.currentGameType != GameType.Multiplayer) {
				
				// RPM rises at 1 / gear per second. From gear 1 at RPM 0.1 it reaches 1 after 0.9
				// s and shifts to gear 2 with RPM 0.2, which then takes 1.6 s to fill. Slowing
				// down lowers RPM to gear / 10 and shifts down.
				if(this.actionMode) {
					//calculate gear
					if(this.targetSpeed > this.speed) {
						if(this.engineRPM < 1f) {
							this.engineRPM += Time.deltaTime * (1f / this.currentGear);
						}
						if(this.engineRPM >= 1f) {
							if(this.currentGear < 5f) {
								this.currentGear++;
								this.engineRPM = this.currentGear / 10f;
							}
						}
					}
					else if(this.targetSpeed < this.speed) {
						if(this.engineRPM > this.currentGear / 10f) {
							this.engineRPM -= Time.deltaTime * (1f / this.currentGear);
						}
						if(this.engineRPM <= this.currentGear / 10f) {
							if(this.currentGear > 1f) {
								this.currentGear--;
								this.engineRPM = this.currentGear / 10f;
							}
						}
					}
					if(this.targetSpeed > this.speed + 2f) {
						this.accelerationAngle = this.engineRPM * 3f;
					}
					else {
						accelerationAngle = 0f;
					}
					
					// Acceleration is scaled by RPM, so a fresh shift accelerates gently; braking
					// uses 100 times brakeSpeed per second, doubled in an emergency.
					if(this.targetSpeed > this.speed) {
						this.speed = Mathf.MoveTowards(this.speed, this.targetSpeed, Time.deltaTime * this.accelerationSpeed * this.engineRPM);
					}
					else {
						this.speed = Mathf.MoveTowards(this.speed, this.targetSpeed, Time.deltaTime * this.brakeSpeed * (this.emergencyBrake ? 200f : 100f));
					}
					if(type == AIType.RACER)
					{
						// Engine pitch follows RPM, from about 0.7 to 1.6.
						engineAudio.pitch = 0.6f + this.engineRPM;
					}
				}
				else {
					if(this.targetSpeed > this.speed) {
						this.speed = Mathf.MoveTowards(this.speed, this.targetSpeed, Time.deltaTime * this.accelerationSpeed);
					}
					else {
						this.speed = Mathf.MoveTowards(this.speed, this.targetSpeed, Time.deltaTime * this.brakeSpeed * (this.emergencyBrake ? 200f : 100f));
					}
				}
				
				Vector3 pos = this.aiTransform.position;
				// Oncoming cars move toward negative z.
				float deltaZ = this.speed * Time.deltaTime * speedFactor;
				if(!isSameDirection)
				{
					deltaZ = -deltaZ;
				}
				
				pos.z += deltaZ;
				
				float deltaHorizontal = 0f;
				
				if(this.isSwitchingLane) {
					float currentMovementTime = Time.time - this.laneChangeMovementBeginTime;
					float extraSteeringFactor = 2f + this.speed / trafficSpeed / 200f;
					// The x position is taken from the easing curve rather than accumulated, so
					// the move depends only on the elapsed time; the move counts as finished when
					// x is within 0.01 of the target.
					pos.x = this.easeInOutQuad(currentMovementTime, this.previousLanePosition, this.nextLanePosition - this.previousLanePosition, this.laneChangeDuration);
					//extra movement effect
					if(DataController.instance.qualityLevel > 1 && this.actionMode) {
						if(this.previousLanePosition > this.nextLanePosition) {
							deltaHorizontal = this.easeInOutQuad(currentMovementTime, 1f, -2f, this.laneChangeDuration);
						}
						else {
							deltaHorizontal = this.easeInOutQuad(currentMovementTime, -1f, 2f, this.laneChangeDuration);
						}
						deltaHorizontal /= this.laneChangeDuration;
						
						if(this.trails.Length > 0) {
							for(int i = 0; i < this.trails.Length; i++) {
								this.trails[i].time = Mathf.Sin(Mathf.PI * (currentMovementTime / this.laneChangeDuration)) * 0.1f;
							}
						}
					}
					float blinkTime = Time.time - this.laneChangeMovementBeginTime;
					if(this._canBlink) {
						// Blinks the left light when moving toward smaller x and the right one
						// otherwise, 0.15 s on and 0.15 s off.
						if(this.nextLanePosition < this.previousLanePosition) {
							if(blinkTime % (blinkerDuration * 2) < blinkerDuration) {
								if(!this.blinkerLeft.enabled)
									this.blinkerLeft.enabled = true;
							}
							else if(this.blinkerLeft.enabled) {
								this.blinkerLeft.enabled = false;
							}
						}
						else {
							if(blinkTime % (blinkerDuration * 2) < blinkerDuration) {
								if(!this.blinkerRight.enabled)
									this.blinkerRight.enabled = true;
							}
							else if(this.blinkerRight.enabled) {
								this.blinkerRight.enabled = false;
							}
						}
					}
					
					if(Mathf.Abs(pos.x - this.nextLanePosition) < 0.01f) {
						this.isSwitchingLane = false;
						if(this._canBlink) {
							this.blinkerRight.enabled = false;
							this.blinkerLeft.enabled = false;
						}
					}
					
					//check whether the lane is available
					//go back to original lane if necessary
					if(this.currentLaneIndex != this.targetLaneIndex && !this.trafficController.checkLaneAvailable(this.targetLaneIndex, this)) {
						this.targetLaneIndex = this.currentLaneIndex;
						this.laneChangeMovementBeginTime = Time.time;
						this.laneChangeDuration *= 0.5f;
						this.previousLanePosition = this.aiTransform.position.x;
						this.nextLanePosition = TrafficController.lanePositions[this.targetLaneIndex] + ((this.level > 2) ? Random.Range(-0.4f, 0.4f) : 0);
					}
				}
				
				
				// The car faces along this frame's movement. Long vehicles have the sideways part
				// damped to 0.2 so they turn less sharply.
				Vector3 dir = (pos - this.aiTransform.position).normalized;
				
				if(dir != Vector3.zero) {
					if(this.type == AIType.LONG) {
						dir.x *= 0.2f;
					}

					Quaternion newRotation = Quaternion.LookRotation(dir);
					this.aiTransform.rotation = Quaternion.Slerp(this.aiTransform.rotation, newRotation, Time.deltaTime * 10f);
					
					if(DataController.instance.qualityLevel > 1 && this.actionMode) {
						this.bodyContainer.localRotation = Quaternion.Lerp(this.bodyContainer.localRotation, 
							Quaternion.Euler(-this.accelerationAngle, this.bodyContainer.localEulerAngles.y, deltaHorizontal * this.skidAngle), 
							Time.deltaTime * 5f);
					}
				}
				
				this.aiTransform.position = pos;
				
				//check positions
				for(int i = 0; i < TrafficController.lanePositions.Length; i++) {
					if(this.aiTransform.position.x > (TrafficController.lanePositions[i] - TrafficController.laneHalfWidth)) {
						if(this.aiTransform.position.x < (TrafficController.lanePositions[i] + TrafficController.laneHalfWidth)) {
							this.currentLaneIndex = i;
							break;
						}
					}
				}
				
				
			}
			
			// Scores a near pass once per car while the player drives normally at speed 100 or
			// more. The window opens when this car is between 0.3 and 3 units, plus its
			// halfLength, behind the player. The lateral gap must be within both half widths plus
			// 0.8, and the sign tells whether this car passed on the player's right (+1) or left
			// (-1).
			if(this.carController.currentSpeed >= 100f && this.carController.carStatus == CarStatus.NORMAL && this.canGiveScore) {
				//score for near pass
				if(this.positionZ > 0f && this.distanceToPlayer > -3 && this.distanceToPlayer < -0.30f) {
					float xDist = Mathf.Abs(this.aiTransform.position.x - this.playerTransform.position.x);
					this.canGiveScore = false;
					if(xDist < this.halfWidth + this.carController.halfWidth + 0.8f) {
						if(this.aiTransform.position.x > this.playerTransform.position.x) {
							GameController.playerMadeNearPass(1f);
						}
						else {
							GameController.playerMadeNearPass(-1f);
						}
						SoundController.instance.playFromPool(AudioType.NEAR_PASS);
					}
				}
			}
		}
	}

	//physics
	
	private void LateUpdate() {
		if(this.isActive) {
			this.checkCollisions();
		}
	}
	
	
	/// <summary>
	/// Compares the footprints on the x-z plane. On first contact the side is chosen by the smaller
	/// overlap: an overlap of 0.4 along z and 1.2 along x is FRONT if this car's centre is ahead,
	/// otherwise BACK. Later frames report Stay with the same side, and separation reports Exit
	/// once.
	/// </summary>
	private void checkCollisions() {
		if(this.isColliderEnabled && this.rect.Overlaps(this.carController.rect)) {
			if(this.lastCollision == CollisionType.NONE) {
				float leftMinusRight = this.carController.rect.max.x - this.rect.min.x;
				float rightMinusLeft = this.rect.max.x - this.carController.rect.min.x;
				float topMinusBottom = this.rect.max.y - this.carController.rect.min.y;
				float bottomMinusTop = this.carController.rect.max.y - this.rect.min.y;
				
				if(Mathf.Min(topMinusBottom, bottomMinusTop) < Mathf.Min(rightMinusLeft, leftMinusRight)) {
					if(this.rect.center.y > this.carController.rect.center.y) {
						this.lastCollision = CollisionType.FRONT;
					}
					else {
						this.lastCollision  = CollisionType.BACK;
					}
				}
				else {
					if(this.rect.center.x > this.carController.rect.center.x) {
						this.lastCollision = CollisionType.RIGHT;
					}
					else {
						this.lastCollision = CollisionType.LEFT;
					}
				}
				
				this.carController.AIColliderEnter(this.lastCollision, this);
			}
			else {
				this.carController.AIColliderStay(this.lastCollision, this);
			}	
		}
		else {
			//check if no collision is set before
			if(this.lastCollision != CollisionType.NONE) {
				this.lastCollision = CollisionType.NONE;
				this.carController.AIColliderExit();
			}	
		}
	}
	
	/// <summary>
	/// Spins the tires by speed * 50 degrees per second and lifts the body to the road curve height
	/// at the normalised z. Brake lights come on while targetSpeed is more than 3 below speed.
	/// </summary>
	private void setDrivingDinamics()
	{
		//tire rotation
		if(DataController.instance.qualityLevel > 1) {
			if(this.tireTransforms[0].renderer.isVisible) {
				for(int i = 0; i < this.tireTransforms.Length; i++) {
					float rotateSpeed = this.speed * Time.deltaTime * 50f;
					this.tireTransforms[i].Rotate(rotateSpeed, 0f, 0f);
				}
			}
			//make the AI objects follow the road
			if(this.isSameDirection) {
				float yPos = this.roadCurve.Evaluate(this.aiTransform.position.z / this.totalRoadLenght);
				//smaller effect for sport and police cars
				if(this.type == AIType.SPORT || this.type == AIType.POLICE) {
					yPos *= 0.7f;
				}
				this.bodyContainer.localPosition = new Vector3(this.bodyContainer.localPosition.x, yPos , this.bodyContainer.localPosition.z);
			}
		}
		
		
		//stop lights
		if(this.isSameDirection && ApplicationController.currentGameType != GameType.Multiplayer) {
			if(this.targetSpeed < this.speed - 3f) {
				//turn on the brake lights
				this.switchStops(true);
			}
			else {
				this.switchStops(false);
			}
		}
	}
	
	/// <summary>
	/// Action-mode crash behaviour: lowers targetSpeed instead of speed, yaws by yRotation * 5
	/// degrees per second and drifts sideways. It begins the flash below 25 instead of 5.
	/// </summary>
	private void crashSimulation() {
		if(!this.actionMode) {
			return;
		}
		
		if(this.speed > 0f) {
			this.targetSpeed = Mathf.Max(0, this.targetSpeed - Time.deltaTime * 20f);
			if(this.isSameDirection) {
				//crash simulation
				this.aiTransform.Rotate(new Vector3(0f, yRotation * 5f * Time.deltaTime, 0f));
				this.aiTransform.position += new Vector3(yRotation * Time.deltaTime, 0f, 0f);
			}
		}
		
		if(ApplicationController.currentGameType == GameType.Multiplayer || this.speed < 25f || (this.aiTransform.position.x > 6f || this.aiTransform.position.x < -6f)) {
			
			if(this.currentBlinkDuration > this.singleblinkDuration) {
				for(int i = 0, renderCount = this.renderers.Length; i < renderCount; i++) {
					this.renderers[i].enabled = !this.renderers[i].enabled;
				}
				this.currentBlinkDuration = 0f;
			}
			
			this.currentBlinkDuration += Time.deltaTime;
			this.totalBlinkDuration += Time.deltaTime;
				
			if(this.totalBlinkDuration >= this.invulnerableDuration) {
				if(ApplicationController.currentGameType != GameType.Multiplayer) {
					this.trafficController.makeReusable(this);
				}
				if(this.lastCollision != CollisionType.NONE) {
					this.carController.AIColliderExit();
				}
			}
		}
		
		else {
			if(this._canBlink) {
				float currrentBlinkTime = Time.time - this.signalsBeginTime;
				if(currrentBlinkTime % (blinkerDuration * 2) < blinkerDuration) {
					this.blinkerLeft.enabled = true;
					this.blinkerRight.enabled = true;
				}
				else {
					this.blinkerLeft.enabled = false;
					this.blinkerRight.enabled = false;
				}
			}
		}
	}
	
	/// <summary>
	/// Turning the lights on always takes effect at once; once on, they stay on for at least 1 s
	/// before they may switch off. Light 0 sets _StopLight to 1 or -0.4 and is shown or hidden only
	/// when lightState is false.
	/// </summary>
	public void switchStops(bool isOn) {
		if(!this.stopLightState || Time.time > this.stopLightTime + 1f) {
			if(this.stopLightState != isOn) {
				this.stopLightState = isOn;
				
				for(int i = 0; i < this.stopLights.Length; i++) {
					if(i == 0) {
						//head lights for far cars, we'll use a shader line
						if(!this.lightState) {
							this.stopLights[i].SetActive(isOn);
						}
						this.stopLights[i].renderer.material.SetFloat("_StopLight", isOn ? 1f : -0.4f);
					}
					else {
						this.stopLights[i].SetActive(isOn);
					}
				}
				if(isOn) {
					stopLightTime = Time.time;
				}
			}
		}
	}
	
	public void switchSignals(bool isOn) {
		if(this._canBlink) {
			this.blinkerLeft.enabled = isOn;
			this.blinkerRight.enabled = isOn;
		}
	}
	
	/// <summary>
	/// Uses one random colour for the first three renderers. Because sharedMaterial is changed,
	/// every object using those materials changes too.
	/// </summary>
	public void changeColor() {
		if(this.availableColors.Length > 0) {
			int colorIndex = Random.Range(0, this.availableColors.Length);
			this.renderers[0].sharedMaterial.SetColor("_Color", this.availableColors[colorIndex]);
			this.renderers[1].sharedMaterial.SetColor("_Color", this.availableColors[colorIndex]);
			this.renderers[2].sharedMaterial.SetColor("_Color", this.availableColors[colorIndex]);
		}
	}
	
	/// <summary>
	/// A positive moveSize moves the car back along z.
	/// </summary>
	public void moveToPosition(float moveSize) {
		this.aiTransform.position = new Vector3(this.aiTransform.position.x, this.aiTransform.position.y, this.aiTransform.position.z - moveSize);
	}
	
	/// <summary>
	/// Parks the car at z -2000 with the engine, lights and lane move reset, and marks it inactive
	/// so Update and LateUpdate skip it.
	/// </summary>
	public void resetAI() {
		this.totalDistance = 0;
		this.aiTransform.position = new Vector3(0, 0, -2000f);
		this.speed = 0;
		this.currentGear = 1f;
		this.engineRPM = 0.1f;
		changeColor();
		this.switchStops(false);
		this.switchSignals(false);
		this.isActive = false;
		this.actionMode = false;
		this.isSwitchingLane = false;
		if(this.trails.Length > 0) {
			for(int i = 0; i < this.trails.Length; i++) {
				this.trails[i].time = 0f;
			}
		}
	}
	
	/// <summary>
	/// Subscribed only while enabled, so disabled cars receive no volume updates.
	/// </summary>
	private void OnEnable() {
		DataController.sfxVolumeChanged += this.volumeChanged;
	}
	private void OnDisable() {
		DataController.sfxVolumeChanged -= this.volumeChanged;
	}
	//to tell the total distance in mileage
	public float getDistance() {
		// With totalDistance 5000 and z 1500 this returns 6.5.
		return (this.totalDistance + this.aiTransform.position.z) / 1000f;
	}
	private bool isCollidingFrontCar(AIController otherCar) {
		// True once this car's front edge reaches the other car's rear edge; it assumes both drive
		// toward positive z.
		if(this.aiTransform.position.z + this.halfLength >= otherCar.transform.position.z - otherCar.halfLength) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Lanes run from 0 to 3. Edge lanes have one neighbour, and on two-way roads lane 2 may only
	/// move to 3. Lane 1 gets {0, 2}, and lane 2 on other roads gets {1, 3}.
	/// </summary>
	private int[] findLaneToSwitch() {
		if(this.currentLaneIndex == 0) {
			return new int[] { 1 };
		}
		else if(this.currentLaneIndex == 3) {
			return new int[] { 2 };
		}
		else if(this.currentLaneIndex == 2 && ApplicationController.currentLaneType == LaneType.Twoway) {
			return new int[] { 3 };
		}
		else {
			return new int[] { currentLaneIndex - 1, currentLaneIndex + 1 };
		}
	}
	
	public Rect rect {
		get {
			// The Rect's y axis holds world z, so the footprint is halfWidth by halfLength around
			// the car's centre.
			return new Rect(this.aiTransform.position.x - halfWidth, this.aiTransform.position.z - halfLength, halfWidth * 2, halfLength * 2);
		}
	}
	
	/// <summary>
	/// Quadratic ease in and out. With start 0, change 4 and duration 2, times 0.5, 1 and 2 give
	/// 0.5, 2 and 4.
	/// </summary>
	private float easeInOutQuad(float time, float startValue, float changeInValue, float duration) {
		time /= duration / 2f;
		if (time < 1f)
			return ((changeInValue / 2f) * time * time) + startValue;
		time--;
		return -changeInValue / 2 * (time * (time - 2f) - 1f) + startValue;
	}
	
	private void OnDrawGizmosSelected() {
		Gizmos.color = Color.yellow;
		// Shows the footprint used by rect as a box 1.5 high.
		Gizmos.DrawWireCube(this.transform.position + new Vector3(0f, 0.75f, 0f), new Vector3(this.halfWidth * 2, 1.5f, this.halfLength * 2));
	}
}
