/*
 * Moves a UI marker left and right each frame to show the tracked movement's vertical value.
 */
using Control;
using UnityEngine;

namespace Games.Racer
{
    public class RacerPedalUI : MonoBehaviour
    {
        [SerializeField] private GameObject _apIndicator;

        private float _maxPosition = 435f;
        private float _minPosition = -435f;

        private void Update()
        {
            float movement = LocationPointer.movement.filteredPosition.y;
            // Input from -1 to 1 is mapped onto marker positions from -435 to 435.
            float targetPosition = EllevikMathf.TranslateRange(movement, -1f, 1f, _minPosition, _maxPosition);
            RectTransform rectTransform = _apIndicator.GetComponent<RectTransform>();

            rectTransform.anchoredPosition = new Vector2(targetPosition, rectTransform.anchoredPosition.y);
        }
    }
}
