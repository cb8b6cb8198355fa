/*
 * Lays out an xSize by ySize grid of Circler units centered on the spawner, or only its border
 * cells when emptySquare is set. Each unit's radius, angle and pulse values come from where it
 * sits. The radius is the unit's distance from the spawner, the large radius scales that by the
 * large-to-small x spacing ratio, and the pulse rate covers the gap in pulseTime. Awake spawns
 * only with spawnOnAwake and always destroys the spawner.
 */
using UnityEngine;

public class SpawnColumns : MonoBehaviour {

	public int xSize;
	public int ySize;
	public float xSpacingSmall;
	public float xSpacingLarge;
	public float ySpacingSmall;
	public float ySpacingLarge;
	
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
		
		
		for(int y = 0; y < ySize; y++)
		{
			for(int x = 0; x < xSize; x++)
			{
				if(!emptySquare || y == 0 || x == 0 || y == ySize-1 || x == xSize-1)
				{
					newCircler = (GameObject)Instantiate(objectToSpawn, transform.position, objectToSpawn.transform.rotation);
					createdCircler = newCircler.GetComponent<Circler>();
					
					float fx = xSize;
					float fy = ySize;
					
					// Centers the row and runs right to left: xSize 3 with spacing 2 gives offsets
					// 2, 0 and -2.
					float xPos = (fx-1)/2 - x;
					xPos = (xPos * xSpacingSmall) + transform.position.x;
					
					float yPos = (fy-1)/2 - y;
					yPos = (yPos * ySpacingSmall) + transform.position.y;
					
					createdCircler.transform.position = new Vector3(xPos, yPos, 0);
					
					createdCircler.radius = Vector3.Distance(createdCircler.transform.position, transform.position);
					createdCircler.radiusSmall = createdCircler.radius;
					// The x spacing ratio is used for both axes; spacings of 2 and 3 turn radius 2
					// into 3.
					createdCircler.radiusLarge = createdCircler.radiusSmall * (xSpacingLarge/ xSpacingSmall);
					
					float xDiff = transform.position.x - createdCircler.transform.position.x;
					float yDiff = transform.position.y - createdCircler.transform.position.y;
					
					// The unit's bearing from the spawner, plus angleOffset; this must match
					// Circler's convention to keep the start position.
					createdCircler.currentAngle = Mathf.Atan2(-yDiff, -xDiff);
					
					createdCircler.currentAngle += angleOffset;
					
					createdCircler.absolutePositionX = transform.position.x;
					createdCircler.absolutePositionY = transform.position.y;
					
					
					// pulseTime must be nonzero. With radii 2 and 3 and pulseTime 0.5 the rate is
					// 2 per second, and a unit at the exact center gets 0 for radius, large radius
					// and rate.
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
