/*
 * Spawns units spaced evenly along the three sides of a triangle centred on this spawner, with
 * corners at distance radius, and then removes the spawner itself. Each Circler gets its distance
 * and bearing from the centre, so it starts where it was placed, and every unit is parented under
 * one holder named circleName.
 */
using UnityEngine;
public class SpawnTriangle : MonoBehaviour {
	
	
	public float radius; //Start Size
	public int countPerSide;
	public int currentColor;
	public float angleOffset;
	public float rotationSpeed;
	public GameObject target;
	public GameObject objectToSpawn;
	public string circleName;
	public bool spawnOnAwake;
	public float pulseTime;
	
	void Awake() {
		if (spawnOnAwake)
			Spawn();
		Destroy(gameObject);
	}
	
	
	public void Spawn() {
		
		GameObject ourObject;
		Circler circler;
		GameObject ourHolder = new GameObject();
		ourHolder.name = circleName;
		for(int j =0;j<3;j++)
		{
			// The corners j and j+1 are the two ends of this side. For j=2, the end is the j=0
			// corner again, which closes the triangle.
			float vx = transform.position.x + (radius) * Mathf.Cos(2.0943951f*j);
			float vy = transform.position.y + (radius) * Mathf.Sin(2.0943951f*j);
			float wx = transform.position.x + (radius) * Mathf.Cos(2.0943951f*(j+1));
			float wy = transform.position.y + (radius) * Mathf.Sin(2.0943951f*(j+1));
			Vector3 v = new Vector3(vx,vy,0);
			Vector3 w = new Vector3(wx,wy,0);
			Vector3 vw = w-v;
			// vw is one step along the side. Since i stops at countPerSide-1, each side holds its
			// start corner but not its end corner, so the next side supplies that corner and no
			// corner gets two units.
			vw/=countPerSide;
			for (int i = 0; i < countPerSide; i++) {
				ourObject = (GameObject) Instantiate(objectToSpawn, transform.position, objectToSpawn.transform.rotation);
				circler = ourObject.GetComponent<Circler>();
				circler.transform.position = v + vw*i;
				// Points partway along a side lie closer to the centre than the corners do. With
				// radius 4, a side's midpoint gets a radius of 2.
				circler.radius =  Vector3.Distance(circler.transform.position, this.transform.position);
				circler.radiusSmall = circler.radius;
				circler.radiusLarge = circler.radius;
				float xDiff = transform.position.x - circler.transform.position.x;
				float yDiff = transform.position.y - circler.transform.position.y;
				// Turns the direction to the center into the unit's bearing, the angle measure
				// Circler uses, so the unit starts where it was placed.
				circler.currentAngle =Mathf.Atan2(-yDiff,-xDiff);
				// The offset is added after the bearing has been matched to the placed position,
				// so a nonzero angleOffset moves the unit away from its spawn point.
				circler.currentAngle += angleOffset;
				circler.absolutePositionX = this.transform.position.x;
				circler.absolutePositionY = this.transform.position.y;
				// Both radii are equal, so the rate is 0 for any nonzero pulseTime.
				circler.pulseRate = (circler.radiusLarge - circler.radiusSmall)/pulseTime;
				circler.rotationSpeed = rotationSpeed;
				circler.currentColor = currentColor;
				circler.transform.localScale = this.transform.localScale;
				// Names take the form circleName-side-index and are not zero-padded.
				circler.name = circleName + "-"+j+"-"+i;
				
				
				if (target) {
					circler.target = target;
				} else {
					circler.target = null;
				}
				circler.transform.parent = ourHolder.transform;
				circler.xSpeed = 0;
				circler.ySpeed = 0;
				circler.ellipseRatio=1;
				circler.Move();
			}
		}
	}
	
}
