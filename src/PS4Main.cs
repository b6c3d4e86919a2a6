/*
 * Declares an empty component deriving from SingletonMonoBehaviour that adds no members.
 */
using UnityEngine;

public class PS4Main : SingletonMonoBehaviour<PS4Main>
{
}
