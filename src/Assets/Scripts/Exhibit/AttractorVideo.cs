/*
 * Plays a looping sequence of captioned attractor videos inside a fading canvas group. Play fades
 * in and starts the first listed video. Each time the PlayVideo component reports a finish, a
 * random video is drawn from a deck without repeats until the deck empties and refills. Stop fades
 * out, then deactivates and stops playback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Collections.Generic;
using DG.Tweening;

namespace com.lordelix.TIAD
{
    public class AttractorVideo : MonoBehaviour
    {
		[SerializeField] private Video[] videos;
		[SerializeField] private CanvasGroup canvasGroup;
		[SerializeField] private Text videoText;
		[SerializeField] private PlayVideo video;

		private List<int> currentVideoDeck;

		[System.Serializable]
		private class Video
		{
			[SerializeField]
			public string fileName;
			[SerializeField]
			public string text;
		}

		void Reset()
		{
			canvasGroup = GetComponentInChildren<CanvasGroup>();
			video = GetComponentInChildren<PlayVideo>();
			videoText = GetComponentInChildren<Text>();

			// Builds the list from the .ogv files, e.g. "big_wave.ogv" gives fileName "big_wave"
			// and caption "BIG WAVE".
			var files = Directory.GetFiles(Application.dataPath + "/Resources/Video", "*.ogv");
			videos = new Video[files.Length];

			int i = 0;
			foreach(var file in files)
			{
				var text = Path.GetFileNameWithoutExtension(file);
				text = text.Replace('_', ' ');
				text = text.ToUpper();

				videos[i] = new Video()
				{
					fileName = Path.GetFileNameWithoutExtension(file),
					text = text
				};
				i += 1;
			}
		}

		void Start()
		{

			video.OnFinished += VideoFinished;
		}

		private void VideoFinished()
		{
			PlayVideoData(videos[GetRandomVideoIndex()]);
		}

		public void Play()
		{
			// Clearing the deck makes the next random pick draw from a full deck.
			currentVideoDeck = null;
			gameObject.SetActive(true);
			// Cancels a running fade-out, so its KillAll cannot deactivate the object after Play.
			canvasGroup.DOKill();
			canvasGroup.DOFade(1f, 1f);
			PlayVideoData(videos[0]);
		}

		public void Stop()
		{
			canvasGroup.DOFade(0, 1f).OnComplete(KillAll);
		}

		private void KillAll()
		{
			gameObject.SetActive(false);
			video.Stop();
		}

		private void PlayVideoData(Video videoData)
		{
			video.Play(videoData.fileName);
			videoText.text = videoData.text;
		}

		private int GetRandomVideoIndex()
		{
			if (currentVideoDeck == null || currentVideoDeck.Count == 0)
			{
				currentVideoDeck = new List<int>();
				for (int i=0; i<videos.Length; i++)
				{
					currentVideoDeck.Add(i);
				}
			}

			// Removing by value is exact because each index sits in the deck once.
			var newVideoIndex = currentVideoDeck[Random.Range(0, currentVideoDeck.Count)];
			currentVideoDeck.Remove(newVideoIndex);

			return newVideoIndex;
		}

	}
}
