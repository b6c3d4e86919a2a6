/*
 * Each public method loads one of six fixed demo scenes by name, replacing whatever is open; the
 * methods share no state and can be called in any order.
 */
using UnityEngine;

public class BokehSceneSelect : MonoBehaviour
{
    public void LoadBokehDemo01()
    {
        // With no mode argument, LoadScene unloads the open scenes, and the name must match a
        // scene in the build settings.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Bokeh01");
    }
    public void LoadBokehDemo02()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Bokeh02");
    }
    public void LoadBokehDemo03()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Bokeh03");
    }
    public void LoadBokehDemo04()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Bokeh04");
    }
    public void LoadBokehDemo05()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Bokeh05");
    }
    public void LoadBokehDemo06()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Bokeh06");
    }
}
