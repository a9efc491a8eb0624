/*
 * Main-menu button handlers that quit the application, load the scene named by mainSceneName, and
 * restart the ding sound from its beginning.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuController : MonoBehaviour
{
    public string mainSceneName = "GameScene";
    public AudioSource dingSource;
    public void Quit()
    {
        Application.Quit();
    }

    public void Play()
    {
        SceneManager.LoadScene(mainSceneName);
    }

    public void PlayDing()
    {
        if (dingSource != null)
        {
            dingSource.Stop();
            dingSource.Play();
        }
    }
}
