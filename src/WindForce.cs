/*
 * Pushes balls along this object's forward axis while they are inside its trigger and drives a fan
 * sound whose "blow" parameter follows the push strength. The FMOD instance is created in Start,
 * started and stopped through EnableSfx, and released on destroy. Each push resets a 0.3 s timer;
 * Update zeroes "blow" once the timer goes negative.
 */
using FMOD.Studio;
using UnityEngine;

public class WindForce : MonoBehaviour
{
	public float force;
	public GameObject forceBase;

	private EventInstance sfx;
	private float sfxTimer;
	public bool sfxPlaying;

	// Use this for initialization
	void Start()
	{
		sfx = FMODUnity.RuntimeManager.CreateInstance(SoundManager.Instance.obsTableFan);
		sfx.setParameterValue("blow", 0f);
		sfx.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform));
		sfxPlaying = false;
	}

	void OnDestroy()
	{
		if (sfx.hasHandle())
		{
			sfx.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
			sfx.release();
			sfxPlaying = false;
		}
	}

	// Update is called once per frame
	void Update()
	{
		sfxTimer -= Time.deltaTime;
		if (sfxTimer < 0) 
		{
			sfx.setParameterValue("blow", 0f);
		}
	}

	public void EnableSfx(bool _enable)
	{
		if (sfx.hasHandle())
		{
			if (_enable)
			{
				if (!sfxPlaying)
				{
					sfx.start();
				}

				sfxPlaying = true;
			}
			else
			{
				if (sfxPlaying)
				{
					sfx.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
				}

				sfxPlaying = false;
			}
		}
	}

	void OnTriggerEnter(Collider other)
	{
		//What to do when a collider hits this
		if (other.CompareTag("Ball"))
		{
			//Ball
			other.GetComponent<Ball>().forces++;
		}
	}

	void OnTriggerStay(Collider other)
	{
		//What to do when a collider hits this
		if (other.CompareTag("Ball"))
		{
			//Ball
			bool apply = false;
			// A ball ignoring forces is still pushed during the 0.3 s after the last ordinary
			// push.
			if (!other.GetComponent<Ball>().ignoreForces)
			{
				apply = true;
				sfxTimer = 0.3f;
			}
			else if (sfxTimer > 0)
			{
				apply = true;
			}

			if (apply)
			{
				var forceDist = 1.6f;
				// mul = sqrt(1.6 - clamped distance): about 1.26 at distance 0, about 0.63 at 1.2,
				// and 0 from 1.6 on. At 1.2, "blow" = 0.63 / 1.6 + 0.5 ≈ 0.9.
				var mul = Mathf.Sqrt(forceDist - Mathf.Clamp(Vector3.Distance(forceBase.transform.position, other.attachedRigidbody.transform.position), 0, forceDist));
				other.attachedRigidbody.AddForce(transform.forward * force * mul);

				sfx.setParameterValue("blow", Mathf.Clamp01(mul / forceDist + 0.5f));
			}
		}
	}

	void OnTriggerExit(Collider other)
	{
		//What to do when a collider hits this
		if (other.CompareTag("Ball"))
		{
			//Ball
			if (other.GetComponent<Ball>().forces>0) other.GetComponent<Ball>().forces--;
		}
	}

	public void Reset()
	{
		sfxTimer = 0;
		sfx.setParameterValue("blow", 0f);
	}
}
