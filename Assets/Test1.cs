/*
 * Variant of the rider test scene that uses FullBodyBipedIK effectors instead of BipedIK solvers.
 * It turns lights on globally and seats a rider on each active car. It points the body, hand and
 * foot effectors at the car's named child transforms and attaches the main camera to camPivot.
 * Update drives the car from inspector values once the rider leaves edit mode.
 */
using UnityEngine;
using RootMotion.FinalIK;

public class Test1: MonoBehaviour {
	public Cubemap reflectionTexture;
	public float steeringAngle;
	public float currentSpeed;
	private CarController currentCar;
	private FullBodyBipedIK bipedIK;
	private RiderController riderController;

	void Start(){
		Shader.SetGlobalTexture ("_ReflectionTex",reflectionTexture);
		// Lights are always on here; unlike Test, there is no toggle.
		Shader.SetGlobalFloat ("_Lights",1.0f);
		foreach (CarController cc in FindObjectsOfType<CarController>()) {
			if(cc.gameObject.activeSelf){
				currentCar = cc;
				SetRider();
			}
		}
	}

	void SetRider(){
		GameObject rider = Instantiate(Resources.Load ("Driver/" + currentCar.carData.rider.ToString())) as GameObject;
		rider.transform.parent = currentCar.bodyTransform;
		rider.transform.localScale = Vector3.one;
		rider.transform.localPosition = Vector3.zero;
		rider.transform.localRotation = Quaternion.identity;
		riderController = rider.GetComponent<RiderController> ();
		riderController.carController = currentCar;
		// riderPelvis is this component's own transform, not a transform of the rider.
		riderController.riderPelvis = transform;
		riderController.pelvisPivot = currentCar.bodyTransform.FindChild ("pelvisPos");
		riderController.spinePivot = currentCar.carTransform.FindChild ("spineIK");
		// Hand targets are also given to the RiderController here; they are the same steering
		// children the effectors use below.
		riderController.leftHand = currentCar.steeringTransform.FindChild ("leftHandIK");
		riderController.rightHand = currentCar.steeringTransform.FindChild ("rightHandIK");
		riderController.leftFootPivot = currentCar.bodyTransform.FindChild ("leftFootIK");
		riderController.rightFootPivot = currentCar.bodyTransform.FindChild ("rightFootIK");
		riderController.lookatPivot = currentCar.carTransform.FindChild ("lookIK");
		riderController.camPivot = currentCar.camPivot;
		riderController.editMode = true;
		bipedIK = rider.GetComponent<FullBodyBipedIK> ();
		bipedIK.solver.bodyEffector.target = currentCar.bodyTransform.FindChild ("pelvisPos");
		// The body effector at half weight pulls the pelvis partly toward pelvisPos. The limb
		// effectors below use full position and rotation weight, so hands and feet lock onto their
		// targets.
		bipedIK.solver.bodyEffector.positionWeight = 0.5f;
		bipedIK.solver.rightHandEffector.target = currentCar.steeringTransform.FindChild ("rightHandIK");
		bipedIK.solver.rightHandEffector.positionWeight = 1.0f;
		bipedIK.solver.rightHandEffector.rotationWeight = 1.0f;
		bipedIK.solver.leftHandEffector.target = currentCar.steeringTransform.FindChild ("leftHandIK");
		bipedIK.solver.leftHandEffector.positionWeight = 1.0f;
		bipedIK.solver.leftHandEffector.rotationWeight = 1.0f;
		bipedIK.solver.rightFootEffector.target = currentCar.bodyTransform.FindChild ("rightFootIK");
		bipedIK.solver.rightFootEffector.positionWeight = 1.0f;
		bipedIK.solver.rightFootEffector.rotationWeight = 1.0f;
		bipedIK.solver.leftFootEffector.target = currentCar.bodyTransform.FindChild ("leftFootIK");
		bipedIK.solver.leftFootEffector.positionWeight = 1.0f;
		bipedIK.solver.leftFootEffector.rotationWeight = 1.0f;
		Camera.main.transform.parent = currentCar.camPivot;
		Camera.main.transform.localPosition = Vector3.zero;
		Camera.main.transform.localRotation = Quaternion.identity;
		Camera.main.transform.localScale = Vector3.one;
	}
	
	void Update(){
		// editMode starts true from SetRider, so the inspector values apply only after it is
		// cleared.
		if (!riderController.editMode) {
			currentCar.steeringAngle = steeringAngle;
			currentCar.currentSpeed = currentSpeed;
		}
	}
}
