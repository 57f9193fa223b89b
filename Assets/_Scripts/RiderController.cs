/*
 * Poses a rider model on a vehicle each frame, shifting the pelvis sideways with steering and
 * pushing the spine forward with speed. Start copies the vehicle's pelvis pivot pose onto the
 * rider and stores the spine's rest position as the base for later offsets. In editMode the lean
 * comes from the body's roll angle instead of steering, the speed factor is fixed, and the pelvis
 * is re-snapped to its pivot every frame. HideRider and ToggleRenderers switch the listed renderer
 * objects, treating names that contain "Arm" separately so arms stay shown while the rest is
 * hidden.
 */
using UnityEngine;

public class RiderController : MonoBehaviour 
{
	public bool editMode = false;

	[Header ("From Rider")]
	public Transform riderPelvis;

	public Transform leftHand;
	public Transform rightHand;

	public Transform headPivot;

	public GameObject[] renderers;

	[Header ("From Car Prefab")]
	public CarController carController;

	public Transform pelvisPivot;
	public Transform spinePivot;

	public Transform leftFootPivot;
	public Transform rightFootPivot;

	public Transform camPivot;
	public Transform lookatPivot;

	Vector3 spinePos;
	float dirFactor;

	Vector3 spineBasePos;

    bool isVisible = true;

	Animator animator;
	
	void Start () 
	{
		spinePos = spinePivot.localPosition;

		spineBasePos = spinePos;

		riderPelvis.position = pelvisPivot.position;
		riderPelvis.rotation = pelvisPivot.rotation;
	}

	/// <summary>
	/// Bends each hand's first five children into a grip across three joint levels. Thumbs get
	/// fixed angles; other fingers keep their x and y and set z, with opposite signs on the two
	/// hands.
	/// </summary>
	void SetRider ()
	{
		// LEFT
		for(int i=0;i<5;i++)
		{
			Transform finger = leftHand.GetChild(i);
			
			if(finger.name == "Biped_LeftHandThumb1")
			{
                finger.localEulerAngles = new Vector3(37, 50, 45);
                finger.GetChild(0).localEulerAngles = new Vector3(0, 7, 6);
                finger.GetChild(0).GetChild(0).localEulerAngles = new Vector3(7, -26, 13);
			}
			else
			{
				finger.localEulerAngles = new Vector3(finger.localEulerAngles.x, finger.localEulerAngles.y, 75f);
				finger.GetChild(0).localEulerAngles = new Vector3(finger.GetChild(0).localEulerAngles.x, finger.GetChild(0).localEulerAngles.y, 70f);
				finger.GetChild(0).GetChild(0).localEulerAngles = new Vector3(finger.GetChild(0).GetChild(0).localEulerAngles.x, finger.GetChild(0).GetChild(0).localEulerAngles.y, 30f);
			}
		}
		
		// RIGHT
		for(int i=0;i<5;i++)
		{
			Transform finger = rightHand.GetChild(i);
			
			if(finger.name == "Biped_RightHandThumb1")
			{
				finger.localEulerAngles = new Vector3(0, 23, 338);
				finger.GetChild(0).localEulerAngles = new Vector3(0, 343, 16);
				finger.GetChild(0).GetChild(0).localEulerAngles = new Vector3(7, 334, 13);
			}
			else
			{
				finger.localEulerAngles = new Vector3(finger.localEulerAngles.x, finger.localEulerAngles.y, -75f);
				finger.GetChild(0).localEulerAngles = new Vector3(finger.GetChild(0).localEulerAngles.x, finger.GetChild(0).localEulerAngles.y, -70f);
				finger.GetChild(0).GetChild(0).localEulerAngles = new Vector3(finger.GetChild(0).GetChild(0).localEulerAngles.x, finger.GetChild(0).GetChild(0).localEulerAngles.y, -30f);
			}
		}
	}

	void Update ()
	{
		float foldFactor = carController.carData.riderFoldFactor;
		float xRotFactor = carController.carData.xRotationFactor;

		// Normalized speed: 75 gives 0.5, and 150 or more gives 1.
		float speedFactor = Mathf.Clamp(carController.currentSpeed / 150, 0, 1);

		if(editMode)
		{
			float zRot = carController.bodyTransform.localEulerAngles.z;

			// Folds a roll such as 350 degrees to 10, so small tilts either way read as positive.
			if(zRot > 90)
				zRot = 360 - zRot;

			speedFactor = Mathf.Clamp(100f/150f, 0, 1);

			// Smoothed lean; a roll of 10 targets 1.
			dirFactor = Mathf.Lerp(dirFactor, zRot/10, Time.deltaTime * 5);
		}
		else
			dirFactor = Mathf.Lerp(dirFactor, carController.steeringAngle, Time.deltaTime * 10);

		// Example: dirFactor 20 and xRotFactor 10 shift the pelvis x by 20 * 10 * 0.005 = 1 unit.
		riderPelvis.localPosition = new Vector3(pelvisPivot.localPosition.x + dirFactor * xRotFactor * 0.005f, pelvisPivot.localPosition.y, pelvisPivot.localPosition.z);

		if(!editMode)
		{
			// Fades the forward fold as frontLiftDuration grows, reaching 0 at one third or more.
			float wheelieFactor = Mathf.Clamp(1 - carController.frontLiftDuration * 3, 0, 1);

			spinePos = spineBasePos + spinePivot.forward * ((foldFactor * wheelieFactor) * speedFactor);
			// x is overwritten after the forward offset, so the spine's sideways shift depends
			// only on lean: opposite in sign to the pelvis shift and twice as large.
			spinePos.x = -dirFactor * xRotFactor * 0.010f;

			spinePivot.localPosition = Vector3.Lerp(spinePivot.localPosition, spinePos, Time.deltaTime * 10);
		}

		if(editMode)
		{
			riderPelvis.position = pelvisPivot.position;
			riderPelvis.rotation = pelvisPivot.rotation;
		}
	}

	public void HideRider(bool hide = true)
	{
        this.isVisible = !hide;

        foreach (GameObject renderer in renderers)
        {
            if (renderer.name.Contains("Arm"))
            {
                renderer.SetActive(true);
            }
            else
                renderer.SetActive(!hide);
        }
	}

	/// <summary>
	/// Flips every renderer while visible; while hidden, only arm objects flip and the rest are
	/// forced off.
	/// </summary>
	public void ToggleRenderers()
	{
        foreach (GameObject renderer in renderers)
        {
            if (isVisible)
            {
                renderer.SetActive(!renderer.activeSelf);
            }
            else
            {
                if (renderer.name.Contains("Arm"))
                {
                    renderer.SetActive(!renderer.activeSelf);
                }
                else
                    renderer.SetActive(false);
            }
        }
	}
}
