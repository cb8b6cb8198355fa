using UnityEngine;

/// <summary>
/// Holds the starting height and hover angle for a floating title; it has no Update.
/// </summary>
public class TitleFloat : MonoBehaviour {
	
	float absolutePositionY;
	public float hoverHeight;
	public float hoverSpeed;
	float hoverAngle;
	
	// Use this for initialization
	void Start () {
		absolutePositionY = transform.position.y;
		hoverAngle = 0;
	}
}
