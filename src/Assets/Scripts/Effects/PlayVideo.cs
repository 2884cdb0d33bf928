/*
 * Shows a movie or still image from Resources on a RawImage, activating its own object while shown
 * and deactivating it on Stop. Play and ShowImage both stop any current texture first. A movie's
 * sound plays through an AudioSource that is added on first use, and for non-looping movies Update
 * raises OnFinished once when playback ends.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
  public class PlayVideo : MonoBehaviour
  {
    [SerializeField]
    private RawImage image;

    [SerializeField]
    private bool looping = true;

    public System.Action OnFinished;

    private AudioSource audioSource;

    private bool isPlaying;

    /// <summary>
    /// Assigns the loaded texture even when it is null, so a missing video leaves the image blank
    /// and silences any previous audio.
    /// </summary>
    public void Play(string video)
    {
      if(image.texture != null)
      {
        Stop();
      }

      isPlaying = true;

      // Must come after Stop, which deactivates this object.
      gameObject.SetActive(true);

      MovieTexture movie = Resources.Load<MovieTexture>("Video/" + video);
      image.texture = movie;

      if(movie != null)
      {
        movie.Stop();
        movie.Play();
        movie.loop = looping;

        if(audioSource == null)
        {
          audioSource = gameObject.AddComponent<AudioSource>();
        }

        audioSource.clip = movie.audioClip;
        audioSource.loop = looping;
        audioSource.Play();
      }
      else
      {
        if(audioSource != null)
        {
          audioSource.Stop();
        }
      }
    }

    public void ShowImage(string imageName)
    {
      if(image.texture != null)
      {
        Stop();
      }

      gameObject.SetActive(true);
      Texture texture = Resources.Load<Texture>("Images/" + imageName);
      image.texture = texture;
    }

    public void Stop()
    {
      MovieTexture movie = image.texture as MovieTexture;
      if(movie != null)
      {
        movie.Stop();
      }

      if(audioSource != null)
      {
        audioSource.Stop();
      }

      isPlaying = false;

      gameObject.SetActive(false);
    }

    private void OnDisable()
    {
      Stop();
    }

    private void Update()
    {
      if(!looping && isPlaying)
      {
        MovieTexture movie = image.texture as MovieTexture;
        if(movie != null && !movie.isPlaying)
        {
          // isPlaying is cleared before the callback so OnFinished fires only once per Play.
          isPlaying = false;
          if(OnFinished != null)
          {
            OnFinished();
          }
        }
      }
    }
  }
}
