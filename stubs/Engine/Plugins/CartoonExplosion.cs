// Stand-in for the Raving Bots Cartoon Explosion asset (RavingBots.CartoonExplosion): effects keep a playing flag only.
using UnityEngine;

namespace RavingBots.CartoonExplosion
{
    public class CartoonExplosionFX : MonoBehaviour
    {
        public bool isPlaying;
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }
}
