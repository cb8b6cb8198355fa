/*
 * Scatters 200 copies of the star prefab at random points on start, giving each a random size and
 * drift, and groups them under one new "Stars" object.
 */
using UnityEngine;

public class CreateTitleScreenStars : MonoBehaviour
{
	public GameObject star;
	//  Used to determine relative screen positions.
	private float screenHalfX;
	private float screenHalfY;
	void Start()
	{
		screenHalfY = Camera.main.orthographicSize;
		screenHalfX = screenHalfY / 1.6f;
		GameObject newStar;
		TitleScreenStar starScript;
		GameObject instance = new GameObject();
		instance.name = "Stars";
		
		Vector3 randomPosition; //  random position around the starting point.
		float randomX;
		float randomY;
		for(var i = 0; i < 200; i++)
		{
			randomX = (Random.Range(-screenHalfX, screenHalfX));
			// The y range reaches 5 units further down than up.
			randomY = Random.Range(-screenHalfY - 5, screenHalfY);
			randomPosition = new Vector3(randomX, randomY, 0);
			newStar = (GameObject) Instantiate(star, randomPosition, star.transform.rotation);
			starScript = newStar.GetComponent<TitleScreenStar>();
			// Integer Random.Range excludes 10, so scale grows by 1 to 9, and the ySpeed below
			// makes larger stars fall faster.
			starScript.transform.localScale *= Random.Range(1, 10);
			if (i < 10)
			{
				starScript.transform.localScale *= 3f;
			}
			starScript.ySpeed = -starScript.transform.localScale.x * 20;
			starScript.xSpeed = Random.Range(-1f, 1f);
			if (i < 10)
			{
				starScript.xSpeed *= 5;
			}
			starScript.transform.parent = instance.transform;
		}
	}
}
