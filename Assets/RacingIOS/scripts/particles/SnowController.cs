/*
 * Keeps a snow particle emitter just ahead of the player's car and ties particle speed and density
 * to driving speed and the quality setting. Start caches the components and applies the current
 * quality, LateUpdate moves the emitter each frame after the car has moved, and SetQuality is
 * subscribed to quality changes only while the component is enabled.
 */
using UnityEngine;

public class SnowController : MonoBehaviour
{
    Transform myTransform;
    ParticleSystem myParticleSystem;
    CarController carController;

    void Start()
    {
        myTransform = transform;
        myTransform.rotation = Quaternion.identity;
        myParticleSystem = transform.GetComponent<ParticleSystem>();
        carController = GameController.carController;
        SetQuality(DataController.instance.qualityLevel);
    }

    void LateUpdate()
    {
        // x and y stay fixed at 0 and 10, and z leads the car further as speed rises: at z 100 and
        // speed 50, the emitter sits at 100 + 10 + 6 = 116.
        Vector3 newPosition = new Vector3(0, 10, carController.carTransform.position.z + 10 + carController.currentSpeed * 0.12f);
        myTransform.position = newPosition;
        // The sign is flipped and the value scales with speed, so speed 50 gives a start speed of
        // -20.
        myParticleSystem.startSpeed = carController.currentSpeed * -0.4f;
    }

    public void SetQuality(int level)
    {
        // If a quality event arrives before Start has run, calling Start here caches the
        // components first; Start's own call into SetQuality then finds the particle system set,
        // so there is no loop.
        if(myParticleSystem == null)
        {
            Start();
        }
        // Levels 3, 2 and 1 set 3000, 1500 and 1000 particles with snow drops shown; 0 or any
        // other value falls through to 500 with the drops hidden.
        if (level == 3)
        {
            myParticleSystem.emissionRate = 3000;
            CameraController.instance.showSnowDrops(true);
        }
        else if (level == 2)
        {
            myParticleSystem.emissionRate = 1500;
            CameraController.instance.showSnowDrops(true);
        }
        else if (level == 1)
        {
            myParticleSystem.emissionRate = 1000;
            CameraController.instance.showSnowDrops(true);
        }
        else
        {
            myParticleSystem.emissionRate = 500;
            CameraController.instance.showSnowDrops(false);
        }
    }

    void OnEnable()
    {
        DataController.qualityChanged += SetQuality;
    }

    void OnDisable()
    {
        DataController.qualityChanged -= SetQuality;
    }

}
