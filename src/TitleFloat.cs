using UnityEngine;

/// <summary>
/// Hovers a floating title up and down about its starting height.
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

	void Update () {
		hoverAngle += Time.deltaTime * hoverSpeed;
		float offsetY = absolutePositionY + Mathf.Sin(hoverAngle) * hoverHeight;
		transform.position = new Vector3(transform.position.x, offsetY, transform.position.z);
	}
}
