/*
 * Breakable crate. Break, while intact, hides the solid body, plays a sound, shakes the camera and
 * fires debris; Reset restores the pose captured by UpdatePosRot in Start.
 */
using UnityEngine;

public class WoodenBox : MonoBehaviour
{
	private Vector3 position;
	private Quaternion rotation;

	public GameObject solid;
	public ParticleSystem particles;
	public RavingBots.CartoonExplosion.CartoonExplosionFX boomParticles;

	public bool broken;

	void Awake()
	{
		solid.SetActive(true);
		particles.Stop();
	}

	void Start()
	{
		UpdatePosRot();
	}

	void Update()
	{

	}

	public void Reset()
	{
		broken = false;
		solid.SetActive(true);
		particles.Stop();
		boomParticles.Stop();
		solid.transform.position = position;
		solid.transform.rotation = rotation;
	}

	public void UpdatePosRot()
	{
		position = gameObject.transform.position;
		rotation = gameObject.transform.rotation;
	}

	public void Break(Vector3 _velocity)
	{
		// The flag makes later hits do nothing until Reset clears it.
		if (!broken)
		{
			broken = true;

			// The sound's force parameter is the hit speed divided by 10; a hit at speed 15 sends
			// 1.5.
			SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.obsCrate, transform.position, sfxCategory.Obs, sfxPriority.Medium, "force",_velocity.magnitude/10);
			solid.SetActive(false);
			GameState.Instance.mainCamera.GetComponent<MainCamera>().Shake(20f, 0.5f, 0.3f);

			particles.transform.position = transform.position;
			particles.transform.rotation = transform.rotation;
			var velocityOverLifetime = particles.velocityOverLifetime;
			velocityOverLifetime.space = ParticleSystemSimulationSpace.World;
			// Debris drifts in world space with 30% of the hit velocity's X and Z components;
			// vertical velocity is left unchanged.
			velocityOverLifetime.x = new ParticleSystem.MinMaxCurve(){constantMax = _velocity.x * 0.3f};
			velocityOverLifetime.z = new ParticleSystem.MinMaxCurve(){constantMax = _velocity.z * 0.3f};

			boomParticles.Play();
			particles.Play();
		}
	}
}
