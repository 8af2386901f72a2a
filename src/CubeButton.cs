using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Holds a target gameState for other code to read; it has no behaviour of its own.
/// </summary>
public class CubeButton : MonoBehaviour {

    public gameState targetState;

	// Use this for initialization
	void Start () 
	{
			
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
