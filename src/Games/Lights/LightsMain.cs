using Control;
using UnityEngine;

namespace Games.Lights
{
    /// <summary>
    /// Controller of the Lights scene. The drone reveals a slice of the picture for each light it
    /// hovers still over. Easy keeps the drone level (1D); Medium and Hard let the forward lean
    /// move it up and down (2D).
    /// </summary>
    public class LightsMain : AbstractGameController
    {
        [SerializeField] private LightsPlayer _player;
        [SerializeField] private LightsImageSlicer _imageSlicer;

        private void Awake()
        {
            // Set in Awake, because the slicer and the segments read them from their Start onward.
            difficulty = LocationPointer.scenarioLoader.GetCurrentDifficulty();
            setting2 = LocationPointer.scenarioLoader.GetCurrentSetting2();
        }

        private void Start()
        {
            SetupGameUI();

            // Must run before the drone's climb ends, which is when the player reads it.
            if (difficulty != Difficulty.Easy)
            {
                _player.AllowYmovement(_imageSlicer.limitPosition);
            }

            // The lift-off waits on scaled time, so it starts once the user starts the game.
            StartCoroutine(_player.Activate());
        }
    }
}
