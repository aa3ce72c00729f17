/*
 * Plays a colored burst where a ball was collected, then retires itself. Init moves the object to
 * its spline point, which must be set first, and offsets the Explore system by localPos within
 * that frame. It then tints Explore and its Beam, Dust, InnerRing and GrowRing children with one
 * gradient and plays them. Four seconds later, AutoDestroy removes the object from InfiniteRun's
 * allBallExplores list when InfiniteRun exists, and calls Recycle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BallExplore : MonoBehaviour
{
	public CSplinePoint point;
	private ParticleSystem exploreEffect;
	private ParticleSystem beam;
	private ParticleSystem dust;
	private ParticleSystem innerRing;
	private ParticleSystem growRing;
	private ParticleSystem.ColorOverLifetimeModule gateModule;
	private ParticleSystem.ColorOverLifetimeModule beamModule;
	private ParticleSystem.ColorOverLifetimeModule dustModule;
	private ParticleSystem.ColorOverLifetimeModule innerRingModule;
	private ParticleSystem.ColorOverLifetimeModule growRingModule;
	private Gradient gradient;
	private bool isLoaded = false;
	public void Init(Vector3 localPos, Color color)
	{
		transform.position = point.position;
		transform.rotation = point.rotation;
		if (!isLoaded)
		{
			exploreEffect = transform.Find("Explore").gameObject.GetComponent<ParticleSystem>();
			beam = exploreEffect.transform.Find("Beam").gameObject.GetComponent<ParticleSystem>();
			dust = exploreEffect.transform.Find("Dust").gameObject.GetComponent<ParticleSystem>();
			innerRing = exploreEffect.transform.Find("InnerRing").gameObject.GetComponent<ParticleSystem>();
			growRing = exploreEffect.transform.Find("GrowRing").gameObject.GetComponent<ParticleSystem>();
			gateModule = exploreEffect.colorOverLifetime;
			beamModule = beam.colorOverLifetime;
			dustModule = dust.colorOverLifetime;
			innerRingModule = innerRing.colorOverLifetime;
			growRingModule = growRing.colorOverLifetime;
		}
		exploreEffect.transform.SetLocalPosition(localPos);
		// The color stays fixed while alpha fades from 0.5 to clear over each particle's life.
		gradient = new Gradient();
		gradient.SetKeys(
			new GradientColorKey[] {
				new GradientColorKey(color, 0.0f),
				new GradientColorKey(color, 1.0f)
			},
			new GradientAlphaKey[] {
				new GradientAlphaKey(0.5f, 0.0f),
				new GradientAlphaKey(0.0f, 1.0f)
			}
		);
		gateModule.color = gradient;
		beamModule.color = gradient;
		dustModule.color = gradient;
		innerRingModule.color = gradient;
		growRingModule.color = gradient;
		exploreEffect.Play();

		StartCoroutine(AutoDestroy(4.0f));
	}
	private IEnumerator AutoDestroy(float delay)
	{
		yield return new WaitForSeconds(delay);
		// InfiniteRun may be gone by the time the delay ends, so the list removal is skipped in
		// that case.
		if (InfiniteRun.Instance)
		{
			InfiniteRun.Instance.allBallExplores.Remove(this);
		}
		this.Recycle();
	}
}
