/*
 * Shows currentText after delayTime. It starts white, turns to the game's green, and when
 * disappears is set it returns to white just before the object is destroyed.
 */
using UnityEngine;

public class TextDisplay : MonoBehaviour {

	public float delayTime;
	public float disappearTime;
	public bool disappears;
	
	private float currentTime;
	TextMesh textMesh;
	public string currentText;
	
	
	private GameMaster gameMaster;
	
	// Use this for initialization
	void Start () {
		// This needs a scene object named "GameMaster" that carries a GameMaster component.
		gameMaster = GameObject.Find("GameMaster").GetComponent<GameMaster>();
		// disappearTime becomes an absolute time. With a delay of 1 and a disappearTime of 2, the
		// text goes white at 2.9 and is removed at 3.
		disappearTime += delayTime;
		currentTime = 0;
		textMesh = (TextMesh) gameObject.GetComponent(typeof (TextMesh));
		if (currentTime < delayTime)
			renderer.enabled = false;
		textMesh.color = Color.white;
		if (!disappears)
			disappearTime = 1;
	}
	
	// Update is called once per frame
	void Update () {
		
		// The text is applied again every frame, so changes to currentText show up right away.
		textMesh.text = currentText;
		
		currentTime += Time.deltaTime;
		
		if (currentTime > delayTime)
			renderer.enabled = true;
		
		if (currentTime - delayTime > .1f && currentTime < disappearTime - .1f) {
			textMesh.color = gameMaster.gameColor_Green;
		}
		
		if (disappears && currentTime > disappearTime - .1f)
			textMesh.color = Color.white;
		
		if (disappears && currentTime > disappearTime)
			Destroy(gameObject);
		
		
		// Without disappears, only this check keeps the text green once the delay has passed.
		if (!disappears && currentTime - delayTime > .1f)
			textMesh.color = gameMaster.gameColor_Green;
	}
}
