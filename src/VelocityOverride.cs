using UnityEngine;

/// <summary>
/// Speed pad: sets the ball's velocity along the pad's forward when it enters moving less than 90
/// degrees from that direction.
/// </summary>
public class VelocityOverride : MonoBehaviour
{
	float offTimer;
	public float power;
	public bool overrideSpeed = true;

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

		if (offTimer>0) offTimer -= Time.deltaTime;

	}

	void OnTriggerEnter(Collider other)
	{
		//What to do when a collider hits this
		if (offTimer <= 0 && other.CompareTag("Ball") && Vector3.Angle(other.GetComponent<Rigidbody>().velocity, transform.forward) < 90)
		{
			if (overrideSpeed)
			{
				// overrideSpeed sets a fixed speed of power; otherwise the ball keeps its speed
				// and only its direction changes.
				other.GetComponent<Rigidbody>().velocity = transform.forward * power;
			}
			else
			{
				other.GetComponent<Rigidbody>().velocity = transform.forward * other.GetComponent<Rigidbody>().velocity.magnitude;
			}
			// A 0.1s cooldown stops repeated triggers from re-applying the boost.
			offTimer = 0.1f;
		}
	}
}
