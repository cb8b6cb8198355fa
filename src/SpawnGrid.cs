/*
 * Builds a square, size by size grid of Circler units around the spawner, or just its outline when
 * emptySquare is set. Each unit's radius equals its distance from the spawner, its large radius
 * scales that by spacingLarge over spacingSmall, and its pulse rate covers the gap in pulseTime.
 * Awake spawns only with spawnOnAwake and always destroys the spawner.
 */
using UnityEngine;

public class SpawnGrid : MonoBehaviour {

	public int size;
	public float spacingSmall;
	public float spacingLarge;
	
	public int currentColor;
	
	public float angleOffset;
	
	public float rotationSpeed;
	
	public GameObject target;
	
	public GameObject objectToSpawn;
	
	public string circleName;
	
	public bool spawnOnAwake;
	
	public float pulseTime;
	public bool emptySquare;
	
	void Awake () {
		if(spawnOnAwake)
		{
			Spawn();
		}
		Destroy(gameObject);
	}
	
	public void Spawn()
	{
		GameObject newCircler;
		Circler createdCircler;
		GameObject parentOfCircle;
		
		parentOfCircle = new GameObject();
		parentOfCircle.name = circleName;
		
		
		for(int y = 0; y < size; y++)
		{
			for(int x = 0; x < size; x++)
			{
				// With emptySquare only border cells pass; size 4 gives 12 of the 16 units.
				if(!emptySquare || y == 0 || x == 0 || y == size-1 || x == size-1)
				{
					newCircler = (GameObject)Instantiate(objectToSpawn, transform.position, objectToSpawn.transform.rotation);
					createdCircler = newCircler.GetComponent<Circler>();
					
					
					float fs = size;
					
					// Size 4 with spacing 1 gives offsets 1.5, 0.5, -0.5 and -1.5; both x and y
					// fall as the index grows.
					float xPos = (fs-1)/2 - x;
					xPos = (xPos * spacingSmall) + transform.position.x;
					
					float yPos = (fs-1)/2 - y;
					yPos = (yPos * spacingSmall) + transform.position.y;
					
					createdCircler.transform.position = new Vector3(xPos, yPos, 0);
					
					createdCircler.radius = Vector3.Distance(createdCircler.transform.position, transform.position);
					createdCircler.radiusSmall = createdCircler.radius;
					createdCircler.radiusLarge = createdCircler.radiusSmall * (spacingLarge/ spacingSmall);
					
					float xDiff = transform.position.x - createdCircler.transform.position.x;
					float yDiff = transform.position.y - createdCircler.transform.position.y;
					
					// This is the unit's bearing from the spawner, since -yDiff and -xDiff are the
					// unit's position minus the spawner's. A unit straight above gets π/2.
					createdCircler.currentAngle = Mathf.Atan2(-yDiff, -xDiff);
					
					createdCircler.currentAngle += angleOffset;
					
					createdCircler.absolutePositionX = transform.position.x;
					createdCircler.absolutePositionY = transform.position.y;
					
					
					// pulseTime must be nonzero. Spacings of 1 and 2 with radius 1.5 give a large
					// radius of 3 and, over a pulseTime of 1, a rate of 1.5.
					createdCircler.pulseRate = (createdCircler.radiusLarge - createdCircler.radiusSmall) / pulseTime;
					
					createdCircler.rotationSpeed = rotationSpeed;
					
					createdCircler.currentColor = currentColor;
					
					createdCircler.transform.localScale = transform.localScale;
					
					
					createdCircler.name = circleName + "-" + x + "-" + y;
					
					if(target)
					{
						createdCircler.target = target;
					}
					else
					{
						createdCircler.target = null;
					}
					
					
					
					createdCircler.transform.parent = parentOfCircle.transform;
					createdCircler.xSpeed = 0;
					createdCircler.ySpeed = 0;
					createdCircler.ellipseRatio = 1;
					createdCircler.Move();
				}
			}
		}
	}
	
	
}
