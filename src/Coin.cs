using UnityEngine;

// Golden carrot: the ball's trigger picks it up once; Reset puts it back.
public class Coin : MonoBehaviour
{
	public GameObject model;
	public bool pickedUp;

	// _pickedUpCount is how many were picked before this one.
	public void PickedUp(int _pickedUpCount)
	{
		if (pickedUp)
		{
			return;
		}
		pickedUp = true;
		SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.obsPickupCoin, transform.position, sfxCategory.Obs, sfxPriority.Medium, "count", _pickedUpCount);
		model.SetActive(false);
		// The ball does not check pickedUp, so the trigger goes off with the carrot.
		GetComponent<Collider>().enabled = false;
	}

	public void Reset()
	{
		pickedUp = false;
		model.SetActive(true);
		GetComponent<Collider>().enabled = true;
	}
}
