using UnityEngine;

/// <summary>
/// Lets an object run its Awake setup, then switches it off at the first Start.
/// </summary>
public class DisableOnStart : MonoBehaviour 
{

	// Use this for initialization
	void Start () 
	{
		this.gameObject.SetActive(false);
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
