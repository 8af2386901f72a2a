using UnityEngine;

// Explodes once when the ball enters its trigger (the ball pushes itself away); Reset rebuilds it.
public class Bomb : MonoBehaviour
{
	public GameObject model;
	public RavingBots.CartoonExplosion.CartoonExplosionFX explosion;
	public bool exploded;

	public void Explode()
	{
		if (exploded)
		{
			return;
		}
		exploded = true;
		SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.obsBombExplode, transform.position, sfxCategory.Obs, sfxPriority.High);
		GameState.Instance.mainCamera.GetComponent<MainCamera>().Shake(20f, 0.7f, 0.5f);
		model.SetActive(false);
		GetComponent<Collider>().enabled = false;
		explosion.Play();
	}

	public void Reset()
	{
		exploded = false;
		model.SetActive(true);
		GetComponent<Collider>().enabled = true;
		explosion.Stop();
	}
}
