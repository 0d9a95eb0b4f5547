/*
 * Button handler that calls ShowRom on the scenario loader's game controller.
 */
using UnityEngine;

namespace Control.ROM
{
    public class ROMButtonScript : MonoBehaviour
    {
        public void ClickOpenRangeOfMotion()
        {
            LocationPointer.scenarioLoader.gameControler.ShowRom();
        }
    }
}
