/*
 * Counts down a per-teleport off timer and draws a line to a linked track piece found by id
 * through TrackManager; SetLinkedId sets the link and line visibility, UpdateLine redraws it.
 */
using UnityEngine;

public class Teleport : MonoBehaviour {
	public float offTimer;
	public LineRenderer line;
	/// <summary>
	/// -1 means no link; any id below zero is treated as unlinked.
	/// </summary>
	public int linkedTeleportId = -1;
	
	void Awake () {
		line.enabled = false;	
	}
	
	void Update () {
		if (offTimer > 0f) {
			// Counts down by frame time and stops once it reaches zero or below, possibly slightly
			// negative.
			offTimer -= Time.deltaTime;
		}
	}
	
	public void TurnOffFor (float _time) {
		offTimer = _time;
	}
	
	public void SetLinkedId (int _id, bool _hide) {
		linkedTeleportId = _id;
		// A valid id whose piece is missing leaves the line's current visibility unchanged.
		if (!_hide && _id >= 0) {
			if (TrackManager.Instance.GetTrackPieceWithId(_id) != null) {
			    line.enabled = true;
			    line.SetPosition(0, transform.position + Vector3.up * 0.1f);
			    line.SetPosition(1, TrackManager.Instance.GetTrackPieceWithId(_id).pos + Vector3.up * 0.1f);
			}
		}
		else {
			line.enabled = false;
		}
	}
	
	public void UpdateLine () {
		if (linkedTeleportId >= 0 && TrackManager.Instance.GetTrackPieceWithId(linkedTeleportId) != null) {
			if (line.enabled) {
				line.SetPosition(0, transform.position + Vector3.up * 0.1f);
				line.SetPosition(1, TrackManager.Instance.GetTrackPieceWithId(linkedTeleportId).pos + Vector3.up * 0.1f);
			}
			else if (TrackManager.Instance.GetTrackPieceWithId(linkedTeleportId).instance.GetComponent<Teleport>().line.enabled) {
				// When this line is hidden, the partner redraws its own if it shows one, assuming it
				// carries a Teleport component.
				TrackManager.Instance.GetTrackPieceWithId(linkedTeleportId).instance.GetComponent<Teleport>().UpdateLine();
			}
		}
	}
	
	public void Reset () {
		offTimer = 0f;
	}
}
