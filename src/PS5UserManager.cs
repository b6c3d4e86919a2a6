/*
 * Declares a component deriving from SingletonMonoBehaviour that adds no members.
 */
using UnityEngine;

public class PS5UserManager : SingletonMonoBehaviour<PS5UserManager>
{
   
}
