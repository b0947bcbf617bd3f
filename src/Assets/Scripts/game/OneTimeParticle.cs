/*
 * Destroys its GameObject on the first frame in which none of the particle systems on it or its
 * children is playing, which is the first Update if there are none.
 */
using UnityEngine;

public class OneTimeParticle : MonoBehaviour
{
    UnityEngine.ParticleSystem[] systems;

    private void Awake()
    {
        systems = GetComponentsInChildren<ParticleSystem>();
    }

    private void Update()
    {
        foreach(var system in systems)
        {
            if (system.isPlaying) { return; }
        }
        // All systems are done playing
        Destroy(gameObject);
    }
}
