using System.Collections;
using System.Collections.Generic;
using Control;
using UnityEngine;

namespace Games.Lights
{
    /// <summary>
    /// Cuts a picture of the chosen image type into a grid of LightsSegments and lights them one at
    /// a time in random order. Easy cuts a single row at the drone's level, the only height it can
    /// fly at. When every slice is revealed the drone lands, the whole picture stays shown for a
    /// moment, and the next picture is cut.
    /// </summary>
    public class LightsImageSlicer : MonoBehaviour
    {
        [SerializeField] private GameObject _segmentPrefab;
        [SerializeField] private LightsPlayer _player;
        [SerializeField] private LightsMain _lightsMain;

        [SerializeField] private int _columns = 4;
        [SerializeField] private int _rows = 3;
        [Tooltip("Distance between the centres of neighbouring slices.")]
        [SerializeField] private float _spacing = 4f;
        [SerializeField] private float _segmentRadius = 1f;
        [Tooltip("Seconds between a revealed slice and the next light.")]
        [SerializeField] private float _sliceDelay = 0.5f;
        [Tooltip("Seconds the whole picture stays shown before the next one.")]
        [SerializeField] private float _pictureTime = 2f;

        private readonly List<LightsSegment> _segments = new List<LightsSegment>();
        private int[] _order;
        private int _shown;

        private int rows => (_lightsMain.difficulty == Difficulty.Easy) ? 1 : _rows;

        /// <summary>
        /// Height of the top and bottom rows above and below the centre.
        /// </summary>
        public float limitPosition => (rows - 1) / 2f * _spacing;

        private void Start()
        {
            CutPicture();
        }

        /// <summary>
        /// Lights the next slice, or moves on to the next picture once all are revealed.
        /// </summary>
        public IEnumerator ShowNextSlice()
        {
            if (_shown == _segments.Count)
            {
                // Runs on this object, because the caller may be the last segment, which the next
                // picture removes.
                StartCoroutine(NextPicture());
                yield break;
            }

            LightsSegment next = _segments[_order[_shown]];
            _shown++;
            yield return new WaitForSeconds(_sliceDelay);
            next.ActivateSegment();
        }

        private IEnumerator NextPicture()
        {
            _player.Hide();
            yield return new WaitForSeconds(_pictureTime);

            foreach (LightsSegment segment in _segments)
            {
                Destroy(segment.gameObject);
            }
            CutPicture();

            // The drone's climb ends by asking for the first slice.
            yield return _player.Activate();
        }

        private void CutPicture()
        {
            List<string> pictures = LocationPointer.resourceLoader.GetImageNames(_lightsMain.setting2);
            string pictureName = pictures[Random.Range(0, pictures.Count)];
            Texture2D picture = Resources.Load<Texture2D>(pictureName);

            float sliceWidth = picture.width / (float)_columns;
            float sliceHeight = picture.height / (float)rows;

            _segments.Clear();
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < _columns; column++)
                {
                    // The grid is centred on this object. Row 0 is the bottom, as in the texture.
                    Vector3 position = transform.position + new Vector3((column - (_columns - 1) / 2f) * _spacing, (row - (rows - 1) / 2f) * _spacing, 0f);
                    LightsSegment segment = Instantiate(_segmentPrefab, position, Quaternion.identity, transform).GetComponent<LightsSegment>();
                    Sprite slice = Sprite.Create(picture, new Rect(column * sliceWidth, row * sliceHeight, sliceWidth, sliceHeight), new Vector2(0.5f, 0.5f));
                    segment.InitializeObject(slice, Color.white, this, limitPosition, _segmentRadius, _player, _lightsMain);
                    _segments.Add(segment);
                }
            }

            _order = EllevikMathf.NonRepeatingRandomGenerator(_segments.Count, _segments.Count);
            _shown = 0;
        }
    }
}
