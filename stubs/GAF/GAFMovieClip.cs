// Stand-in for GAF's movie clip player (GAF.Core): a renderer, so it only records the frame it plays and whether it plays.
using UnityEngine;

namespace GAF.Core
{
    public class GAFMovieClip : MonoBehaviour
    {
        public uint currentFrameNumber = 1;
        public bool isPlaying;

        public void play() { isPlaying = true; }

        public void gotoAndPlay(uint frameNumber)
        {
            currentFrameNumber = frameNumber;
            play();
        }
    }
}
