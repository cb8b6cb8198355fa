/*
 * Places numOfUnits Circler copies of a prefab evenly around a ring, each given the spawner's
 * radius, pulse, rotation, ellipse and color settings and parented under a new object named
 * circleName. In the editor, OnDrawGizmos previews the same angles on a rotated ellipse around
 * target, or around the spawner when there is no target. It colors each preview as the unit would
 * be colored and adds gray spheres at radiusLarge and radiusSmall. Awake spawns only if
 * spawnOnAwake is set, and it destroys the spawner either way.
 */
using UnityEngine;

public class SpawnCircle : MonoBehaviour {

	public int numOfUnits;
	
	public int currentColor;
	
	public float angleOffset;
	
	public float radius;
	
	public float radiusLarge;
	
	public float radiusSmall;
	
	public float rotationSpeed;
	
	public float pulseRate;
	
	public GameObject target;
	
	public GameObject objectToSpawn;
	
	public bool multiColor;
	public int[] colorOrder;
	
	
	public string circleName;
	
	public bool spawnOnAwake;
	
	public float ellipseRatio;
	public float ellipseCurrentAngle;
	public float ellipseRotationSpeed;
	
	
	void Awake () {
		if(spawnOnAwake)
		{
			Spawn();
		}
		Destroy(gameObject);
	}
	
	void OnDrawGizmos()
	{
		Gizmos.DrawWireCube(transform.position, new Vector3(1, 1, 1));
		Vector3 spawnPos;
		for(int i = 0; i < numOfUnits; i++)
		{
			float fi = i;
			float fNum = numOfUnits;
			float percent = fi / fNum;
			
			float angle = percent * 2 * Mathf.PI + angleOffset;
			
			//Calculate initial position of enemies from a circle with a radius variable defined
			float xPos = radius * Mathf.Cos(angle);
			float yPos = radius * Mathf.Sin(angle);
			
			//Transformation to turn circle into ellipse occurs here
			float a = radius * ellipseRatio;
			
			// This is an ellipse with semi-axis radius·ellipseRatio along x and radius along y,
			// rotated by ellipseCurrentAngle. For example, radius 3, ratio 2 and rotation 0 put
			// angle 0 at (6, 0) and angle π/2 at (0, 3).
			xPos  = a * Mathf.Cos(angle) * Mathf.Cos(ellipseCurrentAngle) - radius * Mathf.Sin(angle) * Mathf.Sin(ellipseCurrentAngle);
			yPos  = a * Mathf.Cos(angle) * Mathf.Sin(ellipseCurrentAngle) + radius * Mathf.Sin(angle) * Mathf.Cos(ellipseCurrentAngle);
			
			if(target)
			{
				spawnPos = target.transform.position + new Vector3(xPos, yPos, 0);
			}
			else
			{
				spawnPos = transform.position + new Vector3(xPos, yPos, 0);
			}
			
			if(multiColor)
			{
				// colorOrder must be non-empty when multiColor is set, because the modulo by a
				// zero length throws; two entries make the colors alternate.
				currentColor = colorOrder[i % colorOrder.Length];
			}
			
			// A color code outside 0 to 3 leaves the previous gizmo color in place.
			switch(currentColor)
			{
				case 0:
				Gizmos.color = Color.red;
				break;
				
				case 1:
				Gizmos.color = Color.blue;
				break;
				
				case 2:
				Gizmos.color = Color.green;
				break;
				
				case 3:
				Gizmos.color = Color.yellow;
				break;
			}
			
			Gizmos.DrawWireSphere(spawnPos, transform.lossyScale.x / 2);
		}
		
		Gizmos.color = Color.gray;
		
		if(target)
		{
			spawnPos = target.transform.position;
		}
		else
		{
			spawnPos = transform.position;
		}
		
		Gizmos.DrawWireSphere(spawnPos, radiusLarge);
		Gizmos.DrawWireSphere(spawnPos, radiusSmall);
	}
	
	public void Spawn()
	{
		GameObject newCircler;
		Circler createdCircler;
		GameObject parentOfCircle;
		
		parentOfCircle = new GameObject();
		parentOfCircle.name = circleName;
		
		
		for(int i = 0; i < numOfUnits; i++)
		{
		
			newCircler = (GameObject)Instantiate(objectToSpawn, transform.position, objectToSpawn.transform.rotation);
			createdCircler = newCircler.GetComponent<Circler>();
			
			
			createdCircler.absolutePositionX = transform.position.x;
			createdCircler.absolutePositionY = transform.position.y;
			
			float fi = i;
			float fNum = numOfUnits;
			// Both values are floats so this is not integer division. Four units give angles 0,
			// π/2, π and 3π/2, plus angleOffset.
			float percent = fi / fNum;
			
			createdCircler.currentAngle = percent * 2 * Mathf.PI + angleOffset;
			
			createdCircler.radius = radius;
			createdCircler. radiusLarge  = radiusLarge;
			createdCircler.radiusSmall = radiusSmall;
			createdCircler.pulseRate = pulseRate;
			createdCircler.rotationSpeed = rotationSpeed;
			
			createdCircler.currentColor = currentColor;
			
			createdCircler.transform.localScale = transform.localScale;
			
			
			createdCircler.name = circleName + "-" + i.ToString("000");
			
			createdCircler.ellipseRatio = ellipseRatio;
			createdCircler.ellipseCurrentAngle = ellipseCurrentAngle;
			createdCircler.ellipseRotationSpeed = ellipseRotationSpeed;
			
			if(multiColor)
			{
				// This runs after the plain currentColor assignment, so it overrides that color
				// for every unit.
				createdCircler.currentColor = colorOrder[i % colorOrder.Length];
			}
			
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
			createdCircler.Move();
		}
	}
	
	
}
