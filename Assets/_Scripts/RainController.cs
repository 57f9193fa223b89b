/*
 * Keeps a rain particle system ahead of the player's car and scales its density and sound to the
 * game settings. Each frame it sits 10 units up and 10 ahead of the car, further ahead at higher
 * speed, with particle speed opposing the car's speed. Quality and sfx volume are read from
 * DataController in Start and then follow its change events while the object is enabled.
 */
using UnityEngine;

public class RainController : MonoBehaviour
{
    public ParticleSystem spitParticleSystem;

    Transform myTransform;
    ParticleSystem myParticleSystem;

    CarController carController;

	void Start () 
    {
        myTransform = transform;

        myTransform.rotation = Quaternion.identity;
        myParticleSystem = transform.GetComponent<ParticleSystem>();

        carController = GameController.carController;

        SetQuality(DataController.instance.qualityLevel);
        volumeChanged(DataController.instance.sfxVolume);
	}
	
	void Update () 
    {
        // Example: a car at z 100 with currentSpeed 50 puts the rain at z 100 + 10 + 6 = 116.
        Vector3 pos = new Vector3(0, 10, carController.carTransform.position.z + 10 + carController.currentSpeed * 0.12f);

        myTransform.position = pos;
        // Start speed is negative and proportional to car speed; at 50 the particles start at -25.
        myParticleSystem.startSpeed = carController.currentSpeed * -0.5f;
	}

    public void SetQuality(int level)
    {
        // OnEnable subscribes before Start runs, so a quality event can arrive first; calling
        // Start fills the cached references.
        if (myParticleSystem == null)
            Start();

        // Higher levels emit more from both systems; 0 and any value outside 1 to 3 fall to the
        // lowest rates and hide the camera water drops.
        if (level == 3)
        {
            myParticleSystem.emissionRate = 3000;
            spitParticleSystem.emissionRate = 1000;
            CameraController.instance.showWaterDrops(true);
        }
        else if (level == 2)
        {
            myParticleSystem.emissionRate = 2000;
            spitParticleSystem.emissionRate = 500;
            CameraController.instance.showWaterDrops(true);
        }
        else if (level == 1)
        {
            myParticleSystem.emissionRate = 1500;
            spitParticleSystem.emissionRate = 300;
            CameraController.instance.showWaterDrops(true);
        }
        else
        {
            myParticleSystem.emissionRate = 500;
            spitParticleSystem.emissionRate = 200;
            CameraController.instance.showWaterDrops(false);
        }

    }

    void volumeChanged(float newVolume)
    {
        if (audio != null)
        {
            audio.volume = newVolume;

            // Zero volume stops the loop, and any positive volume restarts it if stopped.
            if (newVolume > 0)
            {
                if (!audio.isPlaying)
                    audio.Play();
            }
            else
            {
                if (audio.isPlaying)
                    audio.Stop();
            }
        }
    }

    void OnEnable()
    {
        // Paired with the removals in OnDisable so a disabled rain object receives no setting
        // changes.
        DataController.sfxVolumeChanged += volumeChanged;
        DataController.qualityChanged += SetQuality;
    }

    void OnDisable()
    {
        DataController.sfxVolumeChanged -= volumeChanged;
        DataController.qualityChanged -= SetQuality;
    }
}
