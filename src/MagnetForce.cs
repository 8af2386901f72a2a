/*
 * Pulls objects tagged Ball that stay inside this trigger along the negative of its forward axis,
 * harder the closer their rigidbody is to forceBase, and keeps each ball's forces count of
 * overlapping volumes. An FMOD event created in Start carries the pull strength in its "pull"
 * parameter. Update drops that parameter to zero once sfxTimer runs out, EnableSfx starts or stops
 * playback, and OnDestroy stops and releases the event.
 */
using UnityEngine;

public class MagnetForce : MonoBehaviour
{
    public float force;
    public GameObject forceBase;

    FMOD.Studio.EventInstance sfx;
    float sfxTimer;
    public bool sfxPlaying;

    // Use this for initialization
    void Start()
    {
        sfx = FMODUnity.RuntimeManager.CreateInstance(SoundManager.Instance.obsMagnet);
        sfx.setParameterValue("pull", 0.0f);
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

    void Update()
    {
        sfxTimer -= Time.deltaTime;
        if (sfxTimer < 0.0f)
        {
            sfx.setParameterValue("pull", 0.0f);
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
        if (other.CompareTag("Ball"))
        {
            other.GetComponent<Ball>().forces += 1;
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("Ball"))
        {
            bool applyForce = false;
            if (other.GetComponent<Ball>().ignoreForces == false)
            {
                applyForce = true;
                // A ball that accepts forces refreshes a 0.3 second window, and during that window
                // the pull keeps acting even if the ball starts ignoring forces.
                sfxTimer = 0.3f;
            }
            else if (sfxTimer > 0.0f)
            {
                applyForce = true;
            }
            
            if (applyForce)
            {
                float forceDist = 1.6f;
                // The distance is clamped to 0..1.6, so the multiplier falls from sqrt(1.6), about
                // 1.26, at the base to 0 at 1.6 or beyond; at a distance of 0.6 it is exactly 1.
                float multiplier = Mathf.Sqrt(forceDist - Mathf.Clamp(Vector3.Distance(forceBase.transform.position, other.attachedRigidbody.transform.position), 0.0f, forceDist));
                other.attachedRigidbody.AddForce(-transform.forward * force * multiplier);
                // At a distance of 0.6 this gives 1/1.6 + 0.2, about 0.83, and any applied pull
                // keeps the parameter at 0.2 or above.
                sfx.setParameterValue("pull", Mathf.Clamp01(multiplier / forceDist + 0.2f));
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Ball"))
        {
            // Stops the count from going below zero when an exit has no matching enter.
            if (other.GetComponent<Ball>().forces > 0)
            {
                other.GetComponent<Ball>().forces -= 1;
            }
        }
    }

    public void Reset()
    {
        sfxTimer = 0.0f;
        sfx.setParameterValue("pull", 0.0f);
    }
}
