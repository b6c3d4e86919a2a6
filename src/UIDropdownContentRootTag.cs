/*
 * Empty component that adds nothing beyond MonoBehaviour; it can mark a GameObject by type.
 */
using UnityEngine;

public class UIDropdownContentRootTag : MonoBehaviour
{
}
