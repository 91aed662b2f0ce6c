// Stand-in for BrunoMikoski.AnimationSequencer.AnimationSequencerController (Animation
// Sequencer): plays an editor-built sequence of animations. The server shows nothing, so Play does
// nothing.
using UnityEngine;

namespace BrunoMikoski.AnimationSequencer
{
    public class AnimationSequencerController : MonoBehaviour
    {
        public void Play()
        {
        }
    }
}
