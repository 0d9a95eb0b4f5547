/*
 * Grows this answer object while another 2D collider overlaps it and the main puzzle script allows
 * scoring, and reports it as answered after a set time of overlap. The growth and timer run in
 * Update, the trigger callbacks switch them on and off, and getAnsweredStatus hands the result to
 * the caller once.
 */
using UnityEngine;

namespace Games.Puzzle
{
    public class PuzzleAnswer : MonoBehaviour
    {
        [SerializeField] private PuzzleMain mainScript;
        [SerializeField] private SpriteRenderer background;
        
        /// <summary>
        /// Seconds of overlap needed before the answer counts; the growth rate is also scaled by
        /// it.
        /// </summary>
        private float totalTime = 1f;
        private float scale_gain = 0.5f;
        
        private bool triggerOn = false;
        public float count;

        private int index = -1; //For figure puzzle mainly

        private Color32 startingColor = Color.white;
        private Color32 wrongColor = new Color32(255, 115, 115, 255);
        private bool answered = false;

        private void Start()
        {
            if(mainScript.difficulty == Difficulty.Easy) scale_gain = 0.3f;
            else scale_gain = 0.5f;
        }

        // Update is called once per frame
        void Update()
        {
            if (mainScript.canScore)
            {
                if (triggerOn)
                {
                    count += Time.deltaTime;
                
                    // The growth speeds up as count rises: with gain 0.5, a 0.016 s frame and
                    // count 0.5, scale is 1 + 0.5 * 0.016 * 0.5 = 1.004.
                    float scale = 1f + scale_gain * (Time.deltaTime * (count / totalTime));
                    this.transform.localScale = this.transform.localScale * scale;

                    if (count > totalTime)
                    {
                        answered = true;
                        
                        triggerOn = false;
                        // Resetting count here means a later overlap starts its full second again.
                        count = 0;
                    }
                }
            }
        }

        public void setIndex(int ind){ index = ind; }
        public int getIndex(){ return index; }

        public bool getAnsweredStatus()
        {
            // Reading the flag also clears it, so each completed overlap is reported to only one
            // caller.
            bool wasAnswered = answered;
            answered = false;
            return wasAnswered;
        }

        public void SetWrongColor()
        {
            background.color = wrongColor;
        }

        public void Reset()
        {
            count = 0;
            answered = false;
            background.color = startingColor;
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            triggerOn = true;
        }

        /// <summary>
        /// Leaving pauses the timer without clearing count, so time from separate overlaps adds up
        /// until completion or Reset.
        /// </summary>
        void OnTriggerExit2D(Collider2D other)
        {
            triggerOn = false;
        }
    }
}
