/*
 * Presents the selected vehicle in a menu road scene by spawning the model, rolling it into view
 * and driving it off again. ChangeCar destroys any previous instance, loads a prefab from
 * Resources under "Cars/", parents it here, attaches a rider and publishes the vehicle's stats to
 * MultiplayerConnection. ShowMoto resets the pose and camera and sets coming, and GoMoto sets
 * going. Update then eases the car, body, camera and rider gaze toward fixed targets while
 * spinning two tires with the distance moved. The camera orbit also tilts with accelerometer input
 * every frame, and DataController's car change event reloads the model while enabled.
 */
using UnityEngine;
using RootMotion.FinalIK;

public class RoadCameraController : MonoBehaviour 
{
    public Transform roadCameraContainer;
    public Transform roadCameraOrbit;

    public Cubemap roadReflection;

    [HideInInspector]
    public CarController currentCar;

    GameObject rider;

    BipedIK bipedIK;

    RiderController riderController;

    /// <summary>
    /// Animation phases: ShowMoto and GoMoto each set one and clear the other, and ChangeCar clears
    /// both.
    /// </summary>
    bool coming, going;
    /// <summary>
    /// Seconds since GoMoto or ShowMoto; only the going phase reads it.
    /// </summary>
    float totalTime;
    float animSpeed = 5;
    
	void Start ()
    {
        ChangeCar(DataController.instance.lastSelectedCarModel);
        ShowMoto();

        Shader.WarmupAllShaders();
	}

    public void ChangeCar(string carModel)
    {
        coming = false;
        going = false;

        if (currentCar != null)
            Destroy(currentCar.gameObject);

        ApplicationController.playerCar = carModel;

        // With an empty model name, no new car is spawned.
        if (ApplicationController.playerCar != string.Empty)
        {
            GameObject carGO = Instantiate((Resources.Load("Cars/" + ApplicationController.playerCar) as GameObject)) as GameObject;
            
            carGO.transform.SetParent(transform);

            currentCar = carGO.GetComponent<CarController>();

            // Same start pose that ShowMoto restores.
            currentCar.carTransform.localPosition = new Vector3(0.48f, 0.02f, -11.11f);
            currentCar.carTransform.localRotation = Quaternion.Euler(0f, 0f, 0f);

            currentCar.SetMirrors(false);
            riderController = currentCar.SetRider();

            //Set multiplayer data
            MultiplayerConnection.CarData = new MultiPlayerCarData(
                currentCar.model,
                currentCar.carData.currentPR,
                currentCar.carData.lastSelectedColor.index,
                currentCar.carData.lastSelectedDecal.index,
                currentCar.carData.lastSelectedTire.index,
                currentCar.carData.upgradedMaxSpeed,
                currentCar.carData.upgradedBraking,
                currentCar.carData.upgradedHandling,
                currentCar.carData.upgradedAcceleration,
                currentCar.carData.upgradedNitro
                );
        }
    }

	void Update ()
    {
        if (coming)
        {
            // Fixed-rate ease: each frame covers deltaTime * 5 of the remaining gap, about 0.08 at
            // 60 fps.
            float step = Time.deltaTime * animSpeed;

            Vector3 oldPos = currentCar.carTransform.localPosition;

            Vector3 roadCamTargetPos = new Vector3(4.25f, 0.7f, 9.2f);

            roadCameraContainer.localPosition = Vector3.Lerp(roadCameraContainer.localPosition, roadCamTargetPos, step);

            // Steering eases toward xRotationFactor/30 and body roll toward -xRotationFactor, so a
            // larger factor gives a deeper lean.
            currentCar.steeringAngle = Mathf.Lerp(currentCar.steeringAngle, currentCar.carData.xRotationFactor/30, step);
            currentCar.carTransform.localPosition = Vector3.Lerp(currentCar.carTransform.localPosition, new Vector3(2.52f, 0.02f, 8.17f), step);
            currentCar.carTransform.localRotation = Quaternion.Lerp(currentCar.carTransform.localRotation, Quaternion.Euler(0f, 7.15f, 0f), step);
            currentCar.bodyTransform.localRotation = Quaternion.Lerp(currentCar.bodyTransform.localRotation, Quaternion.Euler(0f, -0.51f, -currentCar.carData.xRotationFactor), step);
            
            // The rider looks at a world point 1 unit below and 2 ahead of the camera container.
            riderController.lookatPivot.position = Vector3.Lerp(riderController.lookatPivot.position, new Vector3(roadCameraContainer.position.x, roadCameraContainer.position.y - 1f, roadCameraContainer.position.z + 2f), step);

            // Tire spin follows the distance covered this frame: 0.05 units turns the first two
            // tires 6 degrees about x.
            float forwardRot = Vector3.Distance(oldPos, currentCar.carTransform.localPosition) * 120;
            
            currentCar.tires[0].Rotate(forwardRot, 0 ,0);
            currentCar.tires[1].Rotate(forwardRot, 0 ,0);

            // Arrival is judged by the camera alone; the car may still be easing.
            if (Vector3.Distance(roadCameraContainer.localPosition, roadCamTargetPos) < 0.01f)
                coming = false;
        }

        if (going)
        {
            totalTime += Time.deltaTime;
            // Here the blend factor grows with elapsed time, reaching 1 after 10 seconds, so the
            // exit speeds up; at 2 seconds each frame closes 20 percent of the gap.
            float step = totalTime / 10;

            Vector3 oldPos = currentCar.carTransform.localPosition;
            
            roadCameraContainer.localPosition = Vector3.Lerp(roadCameraContainer.localPosition, new Vector3(4.25f, 0.65f, 14.23f), step);
            
            currentCar.steeringAngle = Mathf.Lerp(currentCar.steeringAngle, 0, step);
            currentCar.carTransform.localPosition = Vector3.Lerp(currentCar.carTransform.localPosition, new Vector3(2.62f, 0.02f, 17.4f), step);
            currentCar.carTransform.localRotation = Quaternion.Lerp(currentCar.carTransform.localRotation, Quaternion.Euler(0f, 0f, 0f), step);
            currentCar.bodyTransform.localRotation = Quaternion.Lerp(currentCar.bodyTransform.localRotation, Quaternion.Euler(0f, 0f, 0f), step);

            riderController.lookatPivot.position = Vector3.Lerp(riderController.lookatPivot.position, new Vector3(roadCameraContainer.position.x, roadCameraContainer.position.y, roadCameraContainer.position.z + 20f), step);

            float forwardRot = Vector3.Distance(oldPos, currentCar.carTransform.localPosition) * 120;
            
            currentCar.tires[0].Rotate(forwardRot, 0 ,0);
            currentCar.tires[1].Rotate(forwardRot, 0 ,0);

            if (Vector3.Distance(roadCameraContainer.localPosition, new Vector3(4.25f, 0.65f, 14.23f)) < 0.01f)
                going = false;
        }

        // Device tilt: acceleration y of 0.2 pitches the orbit by -1 degree, and x of 0.2 yaws it
        // by 1 degree.
        Vector3 targetRotation = new Vector3(-(Input.acceleration.y * 5f), Input.acceleration.x * 5f, 0);

        roadCameraOrbit.transform.localRotation = Quaternion.Lerp(roadCameraOrbit.transform.localRotation, Quaternion.Euler(targetRotation), Time.deltaTime * 20f);
	}

    public void ShowMoto()
    {
        if (currentCar != null)
        {
            totalTime = 0;

            currentCar.gameObject.SetActive(true);

            currentCar.currentSpeed = 150;
            currentCar.acceleration = 50;
            currentCar.steeringAngle = 0;
            
            currentCar.carTransform.localPosition = new Vector3(0.48f, 0.02f, -11.11f);
            currentCar.carTransform.localRotation = Quaternion.Euler(0f, 0f, 0f);
            // Body starts rolled 15.77 degrees, and coming eases it to the turn lean.
            currentCar.bodyTransform.localRotation = Quaternion.Euler(0f, 0f, 15.77f);

            currentCar.SetLights(true);

            // Camera start point; coming moves it to (4.25, 0.7, 9.2).
            roadCameraContainer.localPosition = new Vector3(4.25f, 0.65f, 0.86f);
            // Points the global _ReflectionTex shader texture at the road cubemap.
            Shader.SetGlobalTexture("_ReflectionTex", roadReflection);

            going = false;
            coming = true;
        }
    }

    public void GoMoto()
    {
        if (currentCar != null)
        {
            totalTime = 0;

            coming = false;
            going = true;
        }
    }

    public void HideMoto()
    {
        if (currentCar != null)
        {
            currentCar.gameObject.SetActive(false);
            currentCar.SetLights(false);
        }
    }

    void OnEnable()
    {
        DataController.carChanged += ChangeCar;
    }

    void OnDisable()
    {
        DataController.carChanged -= ChangeCar;
    }
}
