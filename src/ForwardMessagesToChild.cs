/*
 * Passes a Reset call on to the child object, if one is set.
 */
using UnityEngine;

public class ForwardMessagesToChild : MonoBehaviour {

    public GameObject child;

    public void Reset() {
        if (child != null) {
            child.SendMessage("Reset", null, SendMessageOptions.DontRequireReceiver);
        }
    }
}
