/*
 * Holds particle objects, sounds and level objects that other code fires by index. Start clears
 * and stops every particle system under each Particles entry. TriggerEffect, TriggerAudio and
 * TriggerCogChange each act on one entry of their own array.
 */
using UnityEngine;

public class EffectTrigger : MonoBehaviour
{
    public GameObject[] Particles;
    public AudioSource[] Sounds;
    public InteractLevelObject[] LvlObjects;

	// Use this for initialization
	void Start ()
    {
	    foreach (GameObject particle in Particles)
        {
            var particleSys = particle.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem part in particleSys)
            {
                if (part)
                {
                    part.Clear();
                    part.Stop();
                }
            }
        }
	}

    public void TriggerEffect(int index)
    {
        // An index at or past the array length does nothing.
        if (index < Particles.Length)
        {
            var particleSys = Particles[index].GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem part in particleSys)
            {
                if (part)
                {
                    part.Clear();
                    part.Play();
                }
            }
        }
    }

    public void TriggerAudio(int index)
    {
        if (index < Sounds.Length)
        {
            Sounds[index].Play();
        }
    }

    public void TriggerCogChange(int index)
    {
        if (GameManager.instance)
        {
            // Does nothing when no GameManager instance exists.
            GameManager.instance.ForceCogChange(LvlObjects[index]);
        }
    }
}
