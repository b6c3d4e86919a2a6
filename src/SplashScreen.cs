/*
 * Loads the scene named "Game" on the first left mouse click.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
public class SplashScreen : SingletonMonoBehaviour<SplashScreen>
{
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            SceneManager.LoadScene("Game");
        }
    }
}
