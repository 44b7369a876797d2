/*
 * An empty MonoBehaviour that only provides a component type to attach to a GameObject.
 */
using UnityEngine;

public class CoroutineStarter : MonoBehaviour
{
	
}
