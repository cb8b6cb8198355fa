/*
 * Builds a curved blade of Circler units from a prefab, each one smaller and at a smaller start
 * angle than the one before, all parented under a new empty object named circleName. Awake spawns
 * only when spawnOnAwake is set, and it always destroys the spawner's own GameObject.
 */
using UnityEngine;

public class SpawnBlade : MonoBehaviour {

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
	public bool skipFirst;
	
	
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
		
		
		for(int i = 0; i < numOfUnits; i++)
		{
		
			// skipFirst drops only the largest unit, index 0; the numbering and sizes of the rest
			// are unchanged.
			if(i > 0 || !skipFirst)
			{
				newCircler = (GameObject)Instantiate(objectToSpawn, transform.position, objectToSpawn.transform.rotation);
				createdCircler = newCircler.GetComponent<Circler>();
				
				
				createdCircler.absolutePositionX = transform.position.x;
				createdCircler.absolutePositionY = transform.position.y;
				
				float fi = i;
				float fNum = numOfUnits;
				// Falls quadratically with i. With 5 units it gives 0.5, 0.32, 0.18, 0.08 and
				// 0.02, so start angles run from π/4 plus angleOffset down to nearly angleOffset.
				float scale = (fNum - fi) * (fNum - fi) * .1f / fNum;
				
				createdCircler.currentAngle = scale * Mathf.PI/2 + angleOffset;
				
				createdCircler.radius = radius;
				createdCircler. radiusLarge  = radiusLarge;
				createdCircler.radiusSmall = radiusSmall;
				createdCircler.pulseRate = pulseRate;
				createdCircler.rotationSpeed = rotationSpeed;
				
				createdCircler.currentColor = currentColor;
				
				// Shrinks linearly: with 5 units, unit 0 keeps the spawner's scale and unit 4 gets
				// a fifth of it.
				createdCircler.transform.localScale = transform.localScale / numOfUnits * (numOfUnits - i);
				
				
				createdCircler.name = circleName + "-" + i.ToString("000");
				
				createdCircler.ellipseRatio = 1;
				createdCircler.ellipseCurrentAngle = 0;
				createdCircler.ellipseRotationSpeed = 0;
				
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
				createdCircler.SetPosition();
				createdCircler.Move();
			}
		}
	}
	
	
}
