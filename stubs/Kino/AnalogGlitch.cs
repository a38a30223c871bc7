// Stand-in for Kino's AnalogGlitch image effect, a renderer's part that is not rebuilt: it keeps the two
// values that the game sets and draws nothing.
using UnityEngine;

namespace Kino
{
    public class AnalogGlitch : MonoBehaviour
    {
        public float scanLineJitter;
        public float colorDrift;
    }
}
