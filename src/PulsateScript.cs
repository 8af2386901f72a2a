/*
 * Pulses the object's scale around its Awake-time scale with a sine of unscaled time, so it keeps
 * pulsing while Time.timeScale is 0.
 */
using UnityEngine;

public class PulsateScript : MonoBehaviour
{
    public float speed = 1;
    public float scale = 0.2f;
    Vector3 originalScale = Vector3.one;

    private void Awake()
    {
        originalScale = transform.localScale;
    }

    // Update is called once per frame
    void Update()
    {
        transform.localScale = originalScale + (Vector3.one * Mathf.Sin(Time.unscaledTime * speed) * scale);
    }
}
