/*
 * Drives the hole at the end of a course. While the ball is within 1 unit, Update raises the flag
 * and plays the pole sound on every frame. When an object tagged Ball enters the trigger and the
 * game is not over, it slows the ball, plays the effects, hides the flag and calls
 * GameState.Instance.Finished. Reset puts the effects and flag back for the next run.
 */
using UnityEngine;

public class Finish : MonoBehaviour
{
    public ParticleSystem confetti;
    public RavingBots.CartoonExplosion.CartoonExplosionFX particles;
    public GameObject flag;

    // Use this for initialization
    void Start()
    {
        
    }



    // Update is called once per frame
    void Update()
    {
        // Example: a distance of 0.3 gives the flag a local y of 0.7 and passes 0.7 as the sound's
        // height parameter.
        float distToFinal= Mathf.Clamp( Vector3.Distance( transform.position, GameState.Instance.ball.transform.position), 0f, 10f);
        if(distToFinal<1f){
            flag.transform.localPosition= new Vector3( flag.transform.localPosition.x, 1f - distToFinal, flag.transform.localPosition.z);
            SoundManager.Instance.PlayClipAtPoint( SoundManager.Instance.uiPole, GameState.Instance.ball.transform.position, sfxCategory.Obs, sfxPriority.High, "height", 1f - distToFinal);
        }
    }

    void OnTriggerEnter( Collider other )
    {
        if(GameState.currentGameState != gameState.GameOver)
        {
            if(other.CompareTag("Ball")){
                SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.obsFinalHole, transform.position, sfxCategory.Obs, sfxPriority.Medium);
                if(other.GetComponent<Rigidbody>()){
                    // Keeps 10% of the horizontal speed and leaves vertical speed unchanged, so
                    // the ball drops into the hole.
                    other.GetComponent<Rigidbody>().velocity= new Vector3( other.GetComponent<Rigidbody>().velocity.x*0.1f, other.GetComponent<Rigidbody>().velocity.y, other.GetComponent<Rigidbody>().velocity.z*0.1f);
                }
                particles.Play();
                confetti.Play();
                flag.SetActive(false);
                GameState.Instance.Finished();
            }
        }
    }
    public void Reset(){
        particles.Stop();
        confetti.Stop();
        // Puts the flag back at its local origin, undoing the raise done in Update.
        flag.transform.localPosition= Vector3.zero;
        flag.SetActive( true );
    }
}
