/*
 * Moves a ball that enters this trigger to whichever pipe end is farthest from it, then relaunches
 * it along that end's forward direction at its previous speed. A 0.1-second cooldown, counted down
 * in Update, blocks the trigger from firing again right after the move.
 */
using UnityEngine;

public class Pipe : MonoBehaviour
{   
    public GameObject[] ends;
    float offTimer;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (offTimer>0)
        {
            offTimer-=Time.deltaTime;
        }
    }

    private void OnTriggerEnter(Collider other) {
        if (offTimer<=0&&other.CompareTag("Ball"))
        {
            int endIt = 0;
            float furthestDist = 0;

            for (int i = 0; i < ends.Length; i++)
            {
                // The farthest end is taken as the exit. ends must hold at least one entry, and
                // endIt stays 0 if no distance is above 0.
                if (Vector3.Distance(other.gameObject.transform.position,ends[i].transform.position)>furthestDist)
                {
                    endIt = i;
                    furthestDist = Vector3.Distance(other.gameObject.transform.position,ends[i].transform.position);
                }
            }

            Vector3 offsetFromTarget = ends[endIt].transform.position-other.GetComponent<Rigidbody>().position;

            float vel = other.GetComponent<Rigidbody>().velocity.magnitude;

            // Every child rigidbody is shifted by the root's offset so the whole ball hierarchy
            // moves together; each one is left with rotation frozen, whatever its constraints were
            // before.
            Rigidbody[] rbs = other.GetComponentsInChildren<Rigidbody>();
            
            foreach (var rb in rbs)
            {
                rb.constraints = RigidbodyConstraints.FreezeAll;
                rb.position += offsetFromTarget;
                rb.constraints = RigidbodyConstraints.FreezeRotation;
            }
            
            other.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
            other.GetComponent<Ball>().dontOverrideVelocity = true;
            other.GetComponent<Rigidbody>().velocity = ends[endIt].transform.forward * vel;
            offTimer = 0.1f;
        }
    }
}
