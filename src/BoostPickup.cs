using UnityEngine;

// One-use speed boost: the ball applies the impulse, this plays the sound and goes away until Reset.
public class BoostPickup : MonoBehaviour
{
	public GameObject model;
	public bool pickedUp;

	// _streak counts the boosts taken in a row, raising the sound.
	public void Boost(int _streak)
	{
		pickedUp = true;
		SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.obsSpeedBoost, transform.position, sfxCategory.Obs, sfxPriority.Medium, "streak", _streak);
		model.SetActive(false);
		// The ball does not check pickedUp, so the trigger goes off with the boost.
		GetComponent<Collider>().enabled = false;
	}

	public void Reset()
	{
		pickedUp = false;
		model.SetActive(true);
		GetComponent<Collider>().enabled = true;
	}
}
