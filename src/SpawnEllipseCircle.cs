/*
 * Spawns a ring of Circler units like the plain circle spawner, but links each unit to the
 * same-index unit of another ring: unit i targets the object named with target's name plus a
 * three-digit index. Start angles are tripled and every unit gets its own ellipse angle, so the
 * inspector's ellipseRatio and ellipseCurrentAngle only shape the editor gizmo. That gizmo draws
 * the configured ellipse and the radiusLarge and radiusSmall spheres. Awake spawns only with
 * spawnOnAwake and always destroys the spawner.
 */
using UnityEngine;

public class SpawnEllipseCircle : MonoBehaviour {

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
			
			// This is a rotated ellipse with semi-axes radius·ellipseRatio and radius, turned by
			// ellipseCurrentAngle.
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
				// colorOrder must be non-empty when multiColor is set; the modulo index cycles
				// through it.
				currentColor = colorOrder[i % colorOrder.Length];
			}
			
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
			float percent = fi / fNum;
			
			// The base angle is tripled: with 4 units and no offset, unit 1 starts at 3π/2 instead
			// of π/2.
			createdCircler.currentAngle = (percent * 2 * Mathf.PI + angleOffset) * 3;
			
			createdCircler.radius = radius;
			createdCircler. radiusLarge  = radiusLarge;
			createdCircler.radiusSmall = radiusSmall;
			createdCircler.pulseRate = pulseRate;
			createdCircler.rotationSpeed = rotationSpeed;
			
			createdCircler.currentColor = currentColor;
			
			createdCircler.transform.localScale = transform.localScale;
			
			
			createdCircler.name = circleName + "-" + i.ToString("000");
			
			// The ratio is 0, and each unit's ellipse angle is its base angle plus π/2, so unit 0
			// with no offset gets π/2.
			createdCircler.ellipseRatio = 0;
			createdCircler.ellipseCurrentAngle = percent * 2 * Mathf.PI + angleOffset + Mathf.PI/2;
			createdCircler.ellipseRotationSpeed = ellipseRotationSpeed;
			
			
			if(multiColor)
			{
				createdCircler.currentColor = colorOrder[i % colorOrder.Length];
			}

			// target must be assigned, since its name is read. For example, a target named Ring
			// with i 3 looks up Ring-003, the naming the circle spawners use; those units must
			// already exist and be active, or Find returns null.
			createdCircler.target = GameObject.Find(target.name + "-" + i.ToString("000"));
			
			createdCircler.transform.parent = parentOfCircle.transform;
			createdCircler.xSpeed = 0;
			createdCircler.ySpeed = 0;
			createdCircler.Move();
		}
	}
	
	
}
