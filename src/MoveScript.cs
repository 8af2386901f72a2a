/*
 * Swings the object along world x around a stored start point, working out its position straight
 * from the time since the track started, so the motion repeats the same way on every run.
 */
using UnityEngine;

public class MoveScript : MonoBehaviour {
    Vector3 startingPos;
    public float speed = 1;
    public float distance = 1;

    // Use this for initialization
    void Start () {
        SetStartingPos(transform.position);
	}
	
	// Update is called once per frame
	void Update ()
    {
    }

    void FixedUpdate()
    {
        SetStateAtTime(Time.time - GameState.Instance.trackStartTime, false);
    }

    void SetStateAtTime(float _time, bool _instant)
    {
        // With speed 1 and distance 1, the offset reaches +1 at about 1.57 seconds.
        transform.position = startingPos + new Vector3(1, 0, 0) * Mathf.Sin(_time * speed) * distance;
    }

    public void SetStartingPos(Vector3 _pos)
    {
        Debug.Log("SetStartingPos " + _pos);
        startingPos = _pos;
    }
}
