/*
 * Runs the in-car cockpit view. Start spawns the driver model under the steering wheel and pins
 * the cockpit to the player's car. Update then eases the wheel toward the steering input each
 * frame and turns the speed and RPM needles.
 */
using UnityEngine;

public class CockpitController : MonoBehaviour
{
    public GameObject driverPrefab;

    public Transform wheelTransform;
    private CarController carController;
    public Transform _transform;

    public Transform cameraTransform;
    public Transform pinForSpeed;
    public Transform pinForRPM;
    public AnimationCurve curveForSpeed;
    public AnimationCurve curveForRPM;

    void Start()
    {
        GameObject driver = Instantiate(driverPrefab) as GameObject;

        driver.transform.parent = wheelTransform;

        carController = GameController.carController;
        _transform.parent = carController.transform;
        _transform.localPosition = Vector3.zero;
    }

    void Update()
    {
        // Lerp with t = 0.85 keeps only 15% of the car's rotation, so the cockpit follows the
        // car's tilt only weakly; the wheel then closes a share of its gap each frame at 20 ×
        // deltaTime.
        _transform.rotation = Quaternion.Lerp(carController.transform.rotation, Quaternion.identity, 0.85f);
        wheelTransform.rotation = Quaternion.Lerp(wheelTransform.rotation, Quaternion.Euler(338, 180, InputController.steeringAngle * 30), 20 * Time.deltaTime);

        pinForSpeed.eulerAngles = new Vector3(321f, 180f, curveForSpeed.Evaluate(carController.currentSpeed));
        pinForRPM.eulerAngles = new Vector3(321f, 180f, curveForRPM.Evaluate(carController.currentRPM));
    }
}
