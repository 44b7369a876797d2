/*
 * Clears and replays the attached particle system whenever the object is re-enabled, if
 * restartOnEnable is set.
 */
using UnityEngine;

public class RestartParticle : MonoBehaviour {

    public  bool restartOnEnable = true;

	private ParticleSystem particle;

    // Use this for initialization
    void Start () {
		particle = gameObject.GetComponent<ParticleSystem>();
    }

    void OnEnable () {
        if(restartOnEnable)
        {
            Restart ();
        }
    }

    /// <summary>
    /// Start caches the particle system only after the first OnEnable, so that first enable skips
    /// the restart.
    /// </summary>
    void Restart()
    {
        if (particle)
        {
            particle.Clear();
            particle.Play(); 
        }
    }
}
