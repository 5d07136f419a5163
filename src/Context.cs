/*
 * Holds one GameObject reference, settable from the inspector or from code.
 */
using UnityEngine;

public class Context : MonoBehaviour
{
    public GameObject Reference;
}
