/*
 * Destroys its own game object as soon as the script loads.
 */
using UnityEngine;

public class DJ : MonoBehaviour {
    void Awake()
	{
		Destroy(this.gameObject);
	}
}
