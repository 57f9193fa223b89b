/*
 * Starts or stops every particle system on this object and its active children.
 */
using UnityEngine;

public class ExhaustController : MonoBehaviour
{
    public void TurnOn()
    {
        // GetComponentsInChildren skips inactive children, so their particles are not touched.
        foreach (ParticleSystem particle in GetComponentsInChildren<ParticleSystem>())
        {
            particle.Play();
        }
    }

    public void TurnOff()
    {
        foreach (ParticleSystem particle in GetComponentsInChildren<ParticleSystem>())
        {
            particle.Stop();
        }
    }
}
