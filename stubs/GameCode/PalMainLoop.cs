/**
 * PalMainLoop: stand-in for the game's main loop, in the downloaded PalMain assembly: it says the game runs, then quits.
**/
using UnityEngine;

namespace Civil
{
    public class PalMainLoop : MonoBehaviour
    {
        void Start()
        {
            Debug.Log(" PalMainLoop: the game is running now.");
            Application.Quit();
        }
    }
}
