/*
 * Spawns a spiral of units around this spawner and then removes the spawner itself. Spawn clones
 * objectToSpawn once per index from startUnit up to numOfUnits, sets up each clone's Circler from
 * that index, and parents every clone under one new holder named circleName.
 */
using UnityEngine;
public class SpawnSpiral : MonoBehaviour {
	
	
	public int numOfUnits;
	public int currentColor;
	public float angleOffset;
	public float radius;
	public float rotationSpeed;
	public GameObject target;
	public GameObject objectToSpawn;
	public bool multiColor;
	public int[] colorOrder;
	public string circleName;
	public bool spawnOnAwake;
	public float scale;
	public int startUnit;
	public bool stayInPlace;
	public bool flip;
	
	public float scaleFactor = 60;
	
	void Awake() {
		if (spawnOnAwake)
			Spawn();
		// This runs whether or not anything spawned, so the spawner never stays in the scene.
		Destroy(gameObject);
	}
	
	
	public void Spawn() {
		
		GameObject ourObject;
		Circler circler;
		GameObject ourHolder = new GameObject();
		ourHolder.name = circleName;
		for (int i = startUnit; i < numOfUnits; i++) {
			ourObject = (GameObject) Instantiate(objectToSpawn, transform.position, objectToSpawn.transform.rotation);
			circler = ourObject.GetComponent<Circler>();
			circler.absolutePositionX = this.transform.position.x;
			circler.absolutePositionY = this.transform.position.y;
			float iAsFloat = i;
			float numOfUnitsAsFloat = numOfUnits;
			// The float copies avoid integer division. For example, i=2 of 8 units gives 0.25, so
			// the angle is π/2 ≈ 1.571.
			float normalizedAngle = iAsFloat / numOfUnitsAsFloat;
			circler.currentAngle = normalizedAngle * 2 * Mathf.PI;
			if (flip)
				circler.currentAngle = -circler.currentAngle;
			
			// The radius grows with the angle, which is what makes the spiral. Scale 2 turns the
			// example above into a radius of ≈ 3.142. The radius is taken before angleOffset is
			// added, and with flip it comes out negative.
			circler.radius = circler.currentAngle * scale;
			circler.rotationSpeed = rotationSpeed;
			circler.currentColor = currentColor;
			// Later units are larger. With scaleFactor 60, i=0 gets 0.5 times the spawner's scale
			// and i=30 gets 1.0 times.
			circler.transform.localScale = this.transform.localScale * (i / scaleFactor + 0.5f);
			
			circler.name = circleName+"-"+i.ToString("000");
			circler.ellipseRatio = 1f;
			circler.ellipseCurrentAngle = 0;
			circler.ellipseRotationSpeed = 0;
			circler.currentAngle += angleOffset;
			if (multiColor) {
				// colorOrder must not be empty when multiColor is set. With three entries, unit 4
				// takes the second entry.
				circler.currentColor = colorOrder[i % colorOrder.Length];
			}
			if (target) {
				circler.target = target;
			} else {
				circler.target = null;
			}
			circler.transform.parent = ourHolder.transform;
			circler.xSpeed = 0;
			circler.ySpeed = 0;
			if (stayInPlace) {
				circler.SetPosition();
				circler.preserveLocation = true;
			}
			circler.Move();
		}
	}
	
}
