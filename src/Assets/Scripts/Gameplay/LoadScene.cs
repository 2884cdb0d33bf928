/*
 * Loads the configured scene one frame after Start, either blocking or in the background. While an
 * async load runs, Update feeds its progress to the optional loading bar each frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

namespace com.lordelix.TIAD
{
  public class LoadScene : MonoBehaviour
  {
    [SerializeField]
    private string sceneName;

    [SerializeField]
    private bool asynchronously = false;

    [SerializeField]
    private LoadingBar loadingBar;

    private AsyncOperation loadOperation;

    private IEnumerator Start()
    {
      // Waiting for the end of the first frame lets this scene render once before loading begins.
      yield return new WaitForEndOfFrame();

      Load();
    }

    private void Load()
    {
      if(asynchronously)
      {
        loadOperation = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Single);
      }
      else
      {
        SceneManager.LoadScene(sceneName);
      }
    }

    private void Update()
    {
      if(loadOperation != null && loadingBar != null)
      {
        loadingBar.UpdateProgress(loadOperation.progress);
      }
    }
  }
}
