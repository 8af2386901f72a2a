/*
 * Sets the rotation on each physics step from the time since GameState.Instance.trackStartTime,
 * instead of adding up per-step increments.
 */
using UnityEngine;

public class RotateScript : MonoBehaviour
{
    public float rotationSpeed;
    public bool rotateX, rotateY, rotateZ;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void FixedUpdate()
    {
        SetStateAtTime(Time.time-(GameState.Instance.trackStartTime), false);
    }

    void SetStateAtTime(float _time, bool _instant)
    {
        Vector3 axis = Vector3.one;
        if(rotateX) {
            axis = Vector3.right;
        }
        if(rotateY) {
            axis = Vector3.up;
        }
        if(rotateZ) {
            axis = Vector3.back;
        }
        // 2 s at rotationSpeed 1 gives 360. If several flags are set, the last one checked wins (Z
        // over Y over X); with no flag set, the axis is Vector3.one.
        GameState.rotateGameObjectAroundPointTo(gameObject, transform.position, axis, _time * 180.0f * rotationSpeed);
    }
}
