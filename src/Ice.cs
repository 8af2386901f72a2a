/*
 * Switches an ice obstacle between intact and broken: a collision with contact points calls Break,
 * which plays a sound and particles and hides the block meshes and the box collider, while Reset
 * brings them back.
 */
using UnityEngine;

public class Ice : MonoBehaviour
{
    public ParticleSystem particles;
    public GameObject[] iceBlocks;
    public GameObject iceCollider;
    public bool broken;

    private void OnCollisionEnter(Collision collision)
    {
        Debug.Log("OnCollisionEnter");

        // A collision that reports no contact points leaves the ice intact.
        if (collision.contacts.Length > 0)
        {
            Break();
        }
    }

    public void Break()
    {
        SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.obsIce, transform.position, sfxCategory.Obs, sfxPriority.Medium);

        particles.Play();

        for (int i = 0; i < iceBlocks.Length; i++)
        {
            iceBlocks[i].GetComponent<MeshRenderer>().enabled = false;
        }

        // With its box collider disabled, the broken ice no longer blocks objects.
        iceCollider.GetComponent<BoxCollider>().enabled = false;

        broken = true;
    }

    public void Reset()
    {
        broken = false;

        particles.Stop();

        for (int i = 0; i < iceBlocks.Length; i++)
        {
            iceBlocks[i].GetComponent<MeshRenderer>().enabled = true;
        }

        iceCollider.GetComponent<BoxCollider>().enabled = true;
    }
}
