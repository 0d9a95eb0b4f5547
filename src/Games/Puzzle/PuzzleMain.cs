using System;
using System.Collections.Generic;
using Control;
using UnityEngine;

namespace Games.Puzzle
{
    /// <summary>
    /// Controller of the Puzzle scene. Each question shows a picture of the chosen image type and
    /// gives every answer tile a different picture of that type, one of them the same. The board
    /// moves a cursor; holding it on a tile chooses that tile. The right tile scores and the next
    /// question follows, a wrong one turns red.
    /// </summary>
    public class PuzzleMain : AbstractGameController
    {
        private int ANSWER_POINTS = 10;

        [SerializeField] private PuzzleAnswer[] _answers;
        /// <summary>
        /// The picture shown on each answer tile, in the order of _answers.
        /// </summary>
        [SerializeField] private SpriteRenderer[] _answerPictures;
        [SerializeField] private SpriteRenderer _questionPicture;

        /// <summary>
        /// The cursor carries the 2D trigger that the tiles react to.
        /// </summary>
        [SerializeField] private Transform _cursor;
        /// <summary>
        /// Distance of the cursor from its start position at the ends of the board's range.
        /// </summary>
        [SerializeField] private Vector2 _cursorRange = new Vector2(4f, 3f);

        /// <summary>
        /// The tiles count the time the cursor stays on them only while this is true.
        /// </summary>
        [NonSerialized] public bool canScore;

        private List<string> _pictureNames;
        private int _rightIndex;
        private Vector3 _cursorStart;
        private Vector3[] _answerScales;

        private void Awake()
        {
            // Set here because the tiles read the difficulty in their Start.
            difficulty = LocationPointer.scenarioLoader.GetCurrentDifficulty();
            setting2 = LocationPointer.scenarioLoader.GetCurrentSetting2();

            _pictureNames = LocationPointer.resourceLoader.GetImageNames(setting2);
            _cursorStart = _cursor.position;

            _answerScales = new Vector3[_answers.Length];
            for (int i = 0; i < _answers.Length; i++)
            {
                _answerScales[i] = _answers[i].transform.localScale;
            }
        }

        private void Start()
        {
            SetupGameUI();

            NextQuestion();
        }

        public override void StartScenario()
        {
            base.StartScenario();
            canScore = true;
        }

        private void Update()
        {
            if (gamePaused)
            {
                return;
            }

            Vector2 position = LocationPointer.movement.filteredPosition;
            _cursor.position = _cursorStart + new Vector3(position.x * _cursorRange.x, position.y * _cursorRange.y, 0f);

            foreach (PuzzleAnswer answer in _answers)
            {
                if (answer.getAnsweredStatus())
                {
                    if (answer.getIndex() == _rightIndex)
                    {
                        AddScore(ANSWER_POINTS);
                        NextQuestion();
                        return;
                    }
                    answer.SetWrongColor();
                }
            }
        }

        /// <summary>
        /// Picks a different picture for each tile and shows one of them as the question. A
        /// tile's index is the number of its picture in the image list.
        /// </summary>
        private void NextQuestion()
        {
            int[] pictures = EllevikMathf.NonRepeatingRandomGenerator(_pictureNames.Count, _answers.Length);
            _rightIndex = pictures[UnityEngine.Random.Range(0, pictures.Length)];
            _questionPicture.sprite = Resources.Load<Sprite>(_pictureNames[_rightIndex]);

            for (int i = 0; i < _answers.Length; i++)
            {
                // Reset leaves the size a tile grew to while chosen.
                _answers[i].Reset();
                _answers[i].transform.localScale = _answerScales[i];
                _answers[i].setIndex(pictures[i]);
                _answerPictures[i].sprite = Resources.Load<Sprite>(_pictureNames[pictures[i]]);
            }
        }
    }
}
