using UnityEngine;

//  Represents an orb that circles another orb and follows that orb around a track.
//  Derived from BaseEnemy.
public class Circler : BaseEnemy
{
	//  The radius of the circle made around a central point.
	public float radius;
	public float radiusLarge;
	public float radiusSmall;
	
	//  The rotation speed the circler moves at.
	public float rotationSpeed;
	public float currentAngle;
	
	//  The rate the circler pulses in and out, creating an expanding
	//  and contracting circle. Gives extra spazz, oooo.
	public float pulseRate;
	
	//  Points to another BaseEnemy whilst circler is alive.
	//  Circler is responsible for setting its absolute position
	//  to the position of the object it's circling.
	public GameObject target;
	private BaseEnemy targetEnemy;
  
  	//  If true, then the circler will not move until it's target moves.
	public bool preserveLocation;
	
	//  Rotates an ellipse around the circle's point's position.
	//  Uses *Radians*.
	public float ellipseCurrentAngle;
	public float ellipseRotationSpeed;
	public float ellipseRatio = 3.0f;
	
	//  FIRST FRAME
	public override void Start()
	{
		// Sets the speeds to zero after the base Start, because Move ignores them and takes the
		// position from the target plus offsets.
		base.Start();
		xSpeed = 0;
		ySpeed = 0;
		
		SetPosition();
		if (preserveLocation && target)
		{
			// When preserving location, the radius and angle come from where the circler was
			// placed relative to its target, undoing the ellipse's x stretch.
			float leftsideDistance = (transform.position.x - target.transform.position.x) / ellipseRatio;
			float upsideDistance = transform.position.y - target.transform.position.y;
			radius = Mathf.Sqrt(leftsideDistance * leftsideDistance + upsideDistance * upsideDistance);
			currentAngle = Mathf.Atan2(upsideDistance, leftsideDistance);
		}
		if (target)
		{
			if (target.GetComponent<BaseEnemy>())
			{
				targetEnemy = target.GetComponent<BaseEnemy>();
			}
			if (targetEnemy)
			{
				// After registering, the target's FixedUpdate drives this circler.
				targetEnemy.ReceiveNewFollower(this.gameObject);
			}
		}
	}
  
	//  Calculates the position based on the circle & ellipse rotation.
	public void SetPosition()
	{
		//  Updates the objects position to fit it's parent position.
		if (target)
		{
			absolutePositionX = target.transform.position.x;
			absolutePositionY = target.transform.position.y;
		}
		//  This gets lame fast. Adjust the width of ellipsis.
		float xRadius = radius * ellipseRatio;
		// Rotates the ellipse point (xRadius cos a, radius sin a) by ellipseCurrentAngle. For
		// example, radius 1 with ratio 3 and both angles 0 gives (3, 0). An ellipse angle of pi/2
		// gives (0, 3).
		xOffset = xRadius * Mathf.Cos(currentAngle) * Mathf.Cos(ellipseCurrentAngle) - (radius) * Mathf.Sin(currentAngle) * Mathf.Sin(ellipseCurrentAngle);
		yOffset = xRadius * Mathf.Cos(currentAngle) * Mathf.Sin(ellipseCurrentAngle) + (radius) * Mathf.Sin(currentAngle) * Mathf.Cos(ellipseCurrentAngle);
	}

	public override void Move()
	{
		float newX = absolutePositionX + xOffset;
		float newY = absolutePositionY + yOffset;
		transform.position = new Vector3(newX, newY, zPos);
	}
	
	//  "Movement" - Added from the Update for frame-rate issues.
	public void CirclerUpdate()
	{
		ellipseCurrentAngle += ellipseRotationSpeed * Time.deltaTime;
		currentAngle += rotationSpeed * Time.deltaTime;
		// Only upward growth wraps. A negative rotationSpeed lets the angle go below zero, which
		// the trig functions handle.
		if (currentAngle > 2 * Mathf.PI)
		{
			currentAngle -= (2 * Mathf.PI);
		}
		if (pulseRate != 0.0f)
		{
			radius += pulseRate * Time.deltaTime;
			if ((radius > radiusLarge && pulseRate > 0) || (radius < radiusSmall && pulseRate < 0))
			{
				pulseRate = -pulseRate;
			}
		  //  Blech. Yeah this is mad hax homes.
		  if (radius > radiusLarge)
		  {
		    // Reflects the overshoot. With radiusLarge 2, a radius of 2.1 becomes 1.9.
		    radius = radiusLarge + (radiusLarge - radius);
		  }
		  
		  if (radius < radiusSmall)
		  {
		    radius = radiusSmall + (radiusSmall - radius);
		  }
		}
		SetPosition();
		// The base step also checks pause and updates this circler's own followers, so nested
		// circlers are stepped in a chain.
		base.FixedUpdate();
	}
	
	public override void FixedUpdate()
	{
		//  Check only if the game isn't already paused. The actual code is executed from the parent class.
		if (!target && !levelMaster.gamePaused)
		{
			CirclerUpdate();
		}
	}
}
