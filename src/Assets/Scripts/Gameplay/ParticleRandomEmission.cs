/*
 * Fires this particle system in bursts forever: after a random wait between timeMin and timeMax
 * seconds, it sets a random constant emission rate between rateMin and rateMax and plays.
 */
using UnityEngine;
using System.Collections;

namespace com.lordelix.TIAD
{
  [RequireComponent(typeof(ParticleSystem))]
  public class ParticleRandomEmission : MonoBehaviour
  {
    [SerializeField]
    private float timeMin = 0.25f;

    [SerializeField]
    private float timeMax = 0.5f;

    [SerializeField]
    private float rateMin = 0.75f;

    [SerializeField]
    private float rateMax = 5f;

    private ParticleSystem particles;
    private ParticleSystem.EmissionModule emission;

    void Start()
    {
      particles = GetComponent<ParticleSystem>();
      emission = particles.emission;

      StartCoroutine(ParticleCoroutine());

      // The coroutine's first step only yields, so this Stop runs before the first Play.
      particles.Stop();
    }

    private IEnumerator ParticleCoroutine()
    {
      while(true)
      {
        yield return new WaitForSeconds(Random.Range(timeMin, timeMax));

        ParticleSystem.MinMaxCurve rate = new ParticleSystem.MinMaxCurve(Random.Range(rateMin, rateMax));
        emission.rate = rate;

        particles.Play();
      }
    }
  }
}
