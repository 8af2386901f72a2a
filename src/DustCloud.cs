/*
 * Plays a puff each time the object is enabled. It waits startDelay, grows toward scale over
 * growDuration, shrinks to zero over shrinkDuration, and then deactivates itself so it can be
 * enabled again.
 */
using UnityEngine;

public class DustCloud : MonoBehaviour
{

    float life = 0;
    public float scale = 0.2f;

    public float startDelay = 0.05f, growDuration = 0.2f, shrinkDuration = 0.5f;

    void OnEnable()
    {
        life = 0;
        transform.localScale = Vector3.zero;
    }

    // Update is called once per frame
    void Update()
    {

        life += Time.deltaTime;

        if (life < growDuration + startDelay)
        {
            if (life > startDelay)
            {
                // Slerps from the current scale rather than from zero, so the approach compounds
                // over frames. With the defaults, life 0.15 gives a factor of 0.5.
                transform.localScale = Vector3.Slerp(transform.localScale, new Vector3(scale, scale, scale), (life - startDelay) / growDuration);
            }
        }
        else if (life < shrinkDuration + startDelay + growDuration)
        {
            transform.localScale = Vector3.Slerp(transform.localScale, Vector3.zero, (life - startDelay - growDuration) / shrinkDuration);
        }
        else
        {
            transform.localScale = Vector3.zero;
            gameObject.SetActive(false);
        }

    }
}
