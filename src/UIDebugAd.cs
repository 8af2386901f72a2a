/*
 * Hides itself once more than one unscaled second has passed since enabling, then reports the ad
 * finished.
 */
using UnityEngine;

public class UIDebugAd : MonoBehaviour {

	float startTime;
	
	void OnEnable() {
		startTime = Time.unscaledTime;
	}
	
	void Update() {
		if (Time.unscaledTime - startTime > 1f) {
			gameObject.SetActive(false);
			GameState.Instance.AdFinished();
		}
	}
	
}
