using UnityEngine;

// On the Chest01-03 prefabs: the lid's pivot, which UIOpenChest swings open.
public class Chest : MonoBehaviour
{
	public GameObject hinge;
}
