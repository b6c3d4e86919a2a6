/*
 * Empty MonoBehaviour: Start and Update have no statements, so attaching it adds no behaviour.
 */
using UnityEngine;

public class Curse : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
