/*
 * Test scene setup that sets global shader reflection and light values, then seats a rider on each
 * active CarController and wires a BipedIK rig to the car's named child transforms. The main
 * camera is parented to the car's camPivot. Update copies the inspector steering angle and speed
 * onto the car, but only once the rider is out of edit mode.
 */
using UnityEngine;
using RootMotion.FinalIK;

public class Test : MonoBehaviour {
	public Cubemap reflectionTexture;
	public bool motorLights;
	public bool trafficLights;
	public float steeringAngle;
	public float currentSpeed;
	private CarController currentCar;
	private BipedIK bipedIK;
	private RiderController riderController;

	void Start(){
		Shader.SetGlobalTexture ("_ReflectionTex",reflectionTexture);
		Shader.SetGlobalTexture ("_TrafficReflectionTex",reflectionTexture);
		// Shader globals are floats, so the bools become 1 or 0.
		Shader.SetGlobalFloat ("_Lights",motorLights?1:0);
		Shader.SetGlobalFloat ("_TrafficLights",trafficLights?1:0);
		// Each active car gets its own rider; with several, currentCar, riderController and the
		// camera end up on the last one found.
		foreach (CarController cc in FindObjectsOfType<CarController>()) {
			if(cc.gameObject.activeSelf){
				currentCar = cc;
				SetRider();
			}
		}
	}

	void SetRider(){
		// The prefab path comes from the car's rider value, as Driver/<rider>; the rider is
		// parented to the body with an identity local transform so it sits at the body's origin.
		GameObject rider = Instantiate(Resources.Load ("Driver/" + currentCar.carData.rider.ToString())) as GameObject;
		rider.transform.parent = currentCar.bodyTransform;
		rider.transform.localScale = Vector3.one;
		rider.transform.localPosition = Vector3.zero;
		rider.transform.localRotation = Quaternion.identity;
		riderController = rider.GetComponent<RiderController> ();
		riderController.carController = currentCar;
		// These pivots are children looked up by exact name; a renamed child leaves the field
		// null.
		riderController.pelvisPivot = currentCar.bodyTransform.FindChild ("pelvisPos");
		riderController.spinePivot = currentCar.carTransform.FindChild ("spineIK");
		riderController.leftFootPivot = currentCar.bodyTransform.FindChild ("leftFootIK");
		riderController.rightFootPivot = currentCar.bodyTransform.FindChild ("rightFootIK");
		riderController.lookatPivot = currentCar.carTransform.FindChild ("lookIK");
		riderController.camPivot = currentCar.camPivot;
		riderController.editMode = true;
		bipedIK = rider.GetComponent<BipedIK> ();
		bipedIK.solvers.spine.target = currentCar.carTransform.FindChild ("spineIK");
		// The spine follows its target at only 0.3 weight, so the torso leans partly toward
		// spineIK rather than snapping to it.
		bipedIK.solvers.spine.SetIKPositionWeight (0.3f);
		bipedIK.solvers.spine.tolerance = 0.5f;
		bipedIK.solvers.spine.useRotationLimits = true;
		bipedIK.solvers.rightHand.target = currentCar.steeringTransform.FindChild ("rightHandIK");
		bipedIK.solvers.rightHand.SetIKPositionWeight (1.0f);
		bipedIK.solvers.rightHand.SetIKRotationWeight (1.0f);
		bipedIK.solvers.rightHand.bendModifierWeight = 0.5f;
		// Goal bend mode bends the arm toward bendGoal, here a steering child, at half weight.
		bipedIK.solvers.rightHand.bendModifier = IKSolverLimb.BendModifier.Goal;
		bipedIK.solvers.rightHand.bendGoal = currentCar.steeringTransform.FindChild ("rightKneeGoal");
		bipedIK.solvers.leftHand.target = currentCar.steeringTransform.FindChild ("leftHandIK");
		bipedIK.solvers.leftHand.SetIKPositionWeight (1.0f);
		bipedIK.solvers.leftHand.SetIKRotationWeight (1.0f);
		bipedIK.solvers.leftHand.bendModifierWeight = 0.5f;
		bipedIK.solvers.leftHand.bendModifier = IKSolverLimb.BendModifier.Goal;
		bipedIK.solvers.leftHand.bendGoal = currentCar.steeringTransform.FindChild ("leftKneeGoal");
		bipedIK.solvers.lookAt.target = currentCar.carTransform.FindChild ("lookIK");
		bipedIK.solvers.lookAt.SetIKPositionWeight (1.0f);
		bipedIK.solvers.lookAt.bodyWeight = 0.1f;
		bipedIK.solvers.lookAt.headWeight = 1.0f;
		bipedIK.solvers.lookAt.eyesWeight = 0.5f;
		bipedIK.solvers.rightFoot.target = currentCar.bodyTransform.FindChild ("rightFootIK");
		bipedIK.solvers.rightFoot.SetIKPositionWeight (1.0f);
		bipedIK.solvers.rightFoot.SetIKRotationWeight (1.0f);
		bipedIK.solvers.rightFoot.bendModifierWeight = 0.5f;
		// Feet use Target bend mode, so the limb bends by the foot target's rotation instead of by
		// a goal.
		bipedIK.solvers.rightFoot.bendModifier = IKSolverLimb.BendModifier.Target;
		bipedIK.solvers.leftFoot.target = currentCar.bodyTransform.FindChild ("leftFootIK");
		bipedIK.solvers.leftFoot.SetIKPositionWeight (1.0f);
		bipedIK.solvers.leftFoot.SetIKRotationWeight (1.0f);
		bipedIK.solvers.leftFoot.bendModifierWeight = 0.5f;
		bipedIK.solvers.leftFoot.bendModifier = IKSolverLimb.BendModifier.Target;
		Camera.main.transform.parent = currentCar.camPivot;
		Camera.main.transform.localPosition = Vector3.zero;
		Camera.main.transform.localRotation = Quaternion.identity;
		Camera.main.transform.localScale = Vector3.one;
	}

	void Update(){
		// editMode is set true in SetRider, so inspector values reach the car only after something
		// clears it; the null check covers a scene with no active car.
		if (riderController != null && !riderController.editMode) {
			currentCar.steeringAngle = steeringAngle;
			currentCar.currentSpeed = currentSpeed;
		}
	}
}
