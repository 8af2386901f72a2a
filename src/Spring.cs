/*
 * Animates a spring board. Awake lowers the platform and sets the springs to their rest scale.
 * Push plays the springboard sound and starts PlatformAnim, which raises the platform with an
 * elastic ease, holds it, and drops it back with a back ease, scaling the springs' Y along with
 * the platform height.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Spring : MonoBehaviour {
    public GameObject platform;
    public GameObject[] springs;

    float springScaleDown;
    /// <summary>
    /// springScaleDown keeps its default of 0, so at rest the springs have zero Y scale;
    /// springScaleUp is their Y scale with the platform fully raised.
    /// </summary>
    float springScaleUp = 0.49f;

    void Awake () {
        platform.transform.localPosition = new Vector3(platform.transform.localPosition.x, 0f, platform.transform.localPosition.z);
        foreach (var spring in springs)
        {
            spring.transform.localScale = new Vector3(spring.transform.localScale.x,springScaleDown,spring.transform.localScale.z);
        }
    }

    public void Push () {
        SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.obsSpringBoard,transform.position,sfxCategory.Obs,sfxPriority.Medium);
        StartCoroutine (PlatformAnim ());

    }

    public IEnumerator PlatformAnim () {

        float _durationOut = 0.5f;
        float _durationIn = 0.15f;
        float targetHeight = 0.4f;

        float startTime = Time.time;
        // A 0.04 s wait before the launch; the later 0.03 s loop is the hold at the top.
        while (Time.time - startTime <= 0.04f) {
            yield return null;
        }

        startTime = Time.time;
        while (Time.time - startTime <= _durationOut) {
            // multy goes from 0 toward 1 over _durationOut; the platform sits at multy * 0.4
            // (multy 0.5 gives 0.2), and the springs get multy passed to Remap with the 0..1 and
            // down..up ranges.
            float multy = GameState.ElasticEaseOut(Time.time - startTime, 0f, 1f, _durationOut);
            platform.transform.localPosition = new Vector3(platform.transform.localPosition.x, multy * targetHeight, platform.transform.localPosition.z);
            foreach (var spring in springs)
            {
                spring.transform.localScale = new Vector3(spring.transform.localScale.x,multy.Remap(0,1,springScaleDown,springScaleUp),spring.transform.localScale.z);
            }
            yield return null;

        }

        // The loop ends on the first frame past the duration, so the top pose is written exactly
        // here instead of being left at the last eased value.
        platform.transform.localPosition = new Vector3(platform.transform.localPosition.x, 1 * targetHeight, platform.transform.localPosition.z);
        foreach (var spring in springs)
        {
            spring.transform.localScale = new Vector3(spring.transform.localScale.x,springScaleUp,spring.transform.localScale.z);
        }

        startTime = Time.time;
        while (Time.time - startTime <= 0.03f) {
            yield return null;
        }

        startTime = Time.time;
        while (Time.time - startTime <= _durationIn) {
            // The ease is inverted, so multy falls from 1 toward 0 over 0.15 s and lowers the
            // platform; the block after the loop snaps it to exactly 0.
            float multy = 1-GameState.BackEaseOut(Time.time - startTime, 0f, 1f, _durationIn);

            platform.transform.localPosition = new Vector3(platform.transform.localPosition.x, multy * targetHeight, platform.transform.localPosition.z);
            foreach (var spring in springs)
            {
                spring.transform.localScale = new Vector3(spring.transform.localScale.x,multy.Remap(0,1,springScaleDown,springScaleUp),spring.transform.localScale.z);
            }
            yield return null;

        }

        platform.transform.localPosition = new Vector3(platform.transform.localPosition.x, 0, platform.transform.localPosition.z);
        foreach (var spring in springs)
        {
            spring.transform.localScale = new Vector3(spring.transform.localScale.x,springScaleDown,spring.transform.localScale.z);
        }
    }
}
