/*
 * Singleton component with a UDSInitialized flag and an UnlockTrophy(int) method whose body is
 * empty.
 */
using UnityEngine;

public class PS5Trophies : SingletonMonoBehaviour<PS5Trophies>
{
    public bool UDSInitialized = false;
    public void UnlockTrophy(int id)
    {
    }
}
