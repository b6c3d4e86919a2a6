/*
 * Holds an array of IntroManager.Page entries set in the inspector.
 */
using UnityEngine;

public class PagesData : MonoBehaviour
{
    public IntroManager.Page[] Pages;   
}
