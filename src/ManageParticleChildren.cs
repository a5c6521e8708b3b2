/*
 * At Start, copies the inspector-set start size, lifetime, color and delay onto each
 * ParticleSystem found on this object and its children.
 */
using UnityEngine;

public class ManageParticleChildren : MonoBehaviour
{
	ParticleSystem[] lights;
	public float lightStartSize;
	public float lightLifetime;
	public Color lightColor;
	public float lightStartDelay;
	void Start()
	{
		lights = GetComponentsInChildren<ParticleSystem>();
		foreach(var light in lights)
		{		
			light.startSize = lightStartSize;
			light.startLifetime = lightLifetime;
			light.startColor = lightColor;
			light.startDelay = lightStartDelay;
		}
	}
}
