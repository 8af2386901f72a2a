/*
 * Holds the pre-game par text and three star models, and SetStars shows each star as earned or
 * unearned.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPreGame : MonoBehaviour
{
	public Text parText;
    public GameObject[] stars;
    public Material[] starMaterial;

	void Start ()
	{
	}
	
	void Update ()
	{
	}

    /// <summary>
    /// Each flag picks starMaterial[1] when true and starMaterial[0] when false.
    /// </summary>
    public void SetStars(bool _s1, bool _s2, bool _s3)
    {
        stars[0].GetComponent<MeshRenderer>().material = _s1 ? starMaterial[1] : starMaterial[0];
        stars[1].GetComponent<MeshRenderer>().material = _s2 ? starMaterial[1] : starMaterial[0];
        stars[2].GetComponent<MeshRenderer>().material = _s3 ? starMaterial[1] : starMaterial[0];
    }
}
