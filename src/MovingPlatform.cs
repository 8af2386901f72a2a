using UnityEngine;
using DG.Tweening;

public class MovingPlatform : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void SetStartingPos(Vector3 _pos)
    {
        // Inactive children are included, so every part gets the same start position.
        MoveScript[] scripts = GetComponentsInChildren<MoveScript>(true);
        foreach(MoveScript script in scripts)
        {
            script.SetStartingPos(_pos);
        }
    }
}
