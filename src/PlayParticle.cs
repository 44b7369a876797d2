/*
 * Plays one particle system chosen by list index; invalid indices throw.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayParticle : MonoBehaviour
{
	public List<ParticleSystem> particles;
	
	public void PlayParticleSystem(int index)
	{
		particles [index].Play ();
	}

}
