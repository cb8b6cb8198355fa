using UnityEngine;

/// <summary>
/// FPS readout used only in debug mode; otherwise it destroys its own object.
/// </summary>
public class HUDFPS : MonoBehaviour
{
	private float accum = 0; // FPS accumulated over the interval
	private int frames = 0; // Frames drawn over the interval
	private float timeleft = 0; // Left time for current interval
	private GameMaster gameMaster;

	public float fps;
	public float sumfps;
	public int sumfpscount;
	public float updateInterval = 0.5f;
	public float lowfps = 1000;

	void Start()
	{
		gameMaster = GameObject.Find ("GameMaster").GetComponent<GameMaster>();
		if (!gameMaster.debugMode) {
			Destroy (gameObject);
		}

		if (!guiText) {
			Debug.Log ("UtilityFramesPerSecond needs a GUIText component!");
			enabled = false;
			return;
		}
		guiText.transform.position = new Vector2 (0.01f, 0.01f);
		guiText.pixelOffset = new Vector2 (0.0f, 0.0f);
		guiText.anchor = TextAnchor.LowerLeft;
		timeleft = updateInterval;
	}
	
	void Update() {

		timeleft -= Time.deltaTime;
		// Adds each frame's rate scaled by timeScale; the sum is averaged over the frame count
		// when the interval ends.
		accum += Time.timeScale/Time.deltaTime;
		++frames;
		
		// Interval ended - update GUI text and start new interval
		if( timeleft <= 0.0 ) {
			// display two fractional digits (f2 format)
			fps = accum/frames;
			// Keeps the lowest interval average. sumfps divided by sumfpscount gives the overall
			// mean.
			if (fps < lowfps) {
				lowfps = fps;
			}
			sumfps += fps;
			sumfpscount++;

			string format = System.String.Format("{0:F2}",fps);
			guiText.text = format;
			if(fps < 10) {
				guiText.material.color = Color.red;
			}
			else {
				if(fps < 30) {
					guiText.material.color = Color.yellow;
				}
				else {
					guiText.material.color = Color.green;
				}
			}
			timeleft = updateInterval;
			accum = 0.0f;
			frames = 0;
		}
	}
}
