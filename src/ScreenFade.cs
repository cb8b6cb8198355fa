/*
 * Plays a timed splash: a full-screen GUI texture fades from opaque to clear, stays clear, then
 * fades back to opaque, after which the logo is hidden, loading text is shown and the last scene
 * in the build is loaded.
 */
using UnityEngine;

public class ScreenFade : MonoBehaviour {
	public float fadeTime;
	private float fadeTimeElapsed;
	private int state; //0 = fade in, 1 = display, 2 = fade out
	private GameObject loadingText;
	private GameObject logo;
	
	
	bool sceneStarting = true;
	
	
	void Awake()
	{
		loadingText = GameObject.Find("LoadingMessage");
		logo = GameObject.Find("Quad");
		loadingText.renderer.enabled = false;
		// The width runs 10 pixels past the right edge of the screen.
		guiTexture.pixelInset = new Rect( 0,0, Screen.width + 10, Screen.height);
		fadeTimeElapsed = 0;
		state = 0;
	}
	
	void Update()
	{
		//Calculate the alpha of the color that we're going to set
		float colorPercent = fadeTimeElapsed / fadeTime;
		
		if(state == 0)
		{
			colorPercent = 1 - colorPercent;
		}
		
		if(state == 1)
		{
			colorPercent = 0;
		}
		
		guiTexture.color = new Color(guiTexture.color.r, guiTexture.color.g, guiTexture.color.b, colorPercent);
		
		fadeTimeElapsed += Time.deltaTime;
		
		// Each of the three phases lasts fadeTime seconds, so with fadeTime 1 the scene loads
		// about 3 seconds in.
		if(fadeTimeElapsed > fadeTime)
		{
			state++;
			fadeTimeElapsed = 0;
			
			//Go to the first level.
			if(state == 3)
			{
				logo.renderer.enabled = false;
				loadingText.renderer.enabled = true;
				Camera.main.backgroundColor = Color.black;
				guiTexture.enabled = false;
				
				Application.LoadLevel(Application.levelCount - 1);
			}
		}
	}
}
