using UnityEngine;

/// <summary>
/// Holds a material reference for other scripts to read; it has no behaviour of its own.
/// </summary>
public class OriginalMaterialScript : MonoBehaviour
{
    public Material originalMaterial;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
