using UnityEngine;

// Loose box the ball can knock about; its pose is restored by TrackManager or by Reset.
public class CardboardBox : MonoBehaviour
{
	private Vector3 position;
	private Quaternion rotation;

	void Start()
	{
		UpdatePosRot();
	}

	public void UpdatePosRot()
	{
		position = transform.position;
		rotation = transform.rotation;
	}

	public void Reset()
	{
		transform.position = position;
		transform.rotation = rotation;
		ResetRigidbody();
	}

	// Called after the pose is put back, so the box does not keep its old motion.
	public void ResetRigidbody()
	{
		foreach (Rigidbody rb in GetComponentsInChildren<Rigidbody>())
		{
			rb.velocity = Vector3.zero;
			rb.angularVelocity = Vector3.zero;
		}
	}
}
