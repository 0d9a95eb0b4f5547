/*
 * Moves a cat left until it reaches x ≤ 0.01, then stops it and swaps its mouth. CatGotoHouse can
 * later send it to a fixed spot. Start sets the run animation and catMove. Update serves catMove
 * first, then the catGotoHouse flag, which moves the cat toward (-1.45, 0.25) at 1 unit per second
 * until it is within 0.001.
 */
using UnityEngine;

namespace Games.Ghost
{
    public class GhostCatMove : MonoBehaviour
    {
        private float catSpeed = 1.0f;
        private bool catMove;
        private bool catGotoHouse;

        public GameObject Mouth1;
        public GameObject Mouth2;

        public Animator animCat;

        // Start is called before the first frame update
        void Start()
        {
            // The animator runs at twice the walking speed, which is 2 for a catSpeed of 1.
            animCat.speed = 2.0f * catSpeed;
            animCat.SetTrigger("Run");
            catMove = true;

            Mouth1.SetActive(true);
            Mouth2.SetActive(false);
        }

        // Update is called once per frame
        void Update()
        {
            if (catMove)
            {
                if (transform.position.x > 0.01f)
                {
                    transform.Translate((-catSpeed) * Time.deltaTime, 0f, 0f);
                }
                else
                {
                    animCat.speed = 1f;
                    animCat.SetTrigger("Stop");
                    Mouth1.SetActive(false);
                    Mouth2.SetActive(true);
                    catMove = false;
                }
            }

            if (catGotoHouse)
            {
                Vector3 targetPosition = new Vector3(-1.45f, 0.25f, 0f);
                float step = 1.0f * Time.deltaTime;

                // MoveTowards does not overshoot the target, so the 0.001 distance check is always
                // met and ends the move.
                transform.position = Vector3.MoveTowards(transform.position, targetPosition, step);

                if (Vector3.Distance(transform.position, targetPosition) < 0.001f)
                {
                    animCat.SetTrigger("Stop");
                    catGotoHouse = false;
                }
            }

           
        }

        public void CatGotoHouse()
        {
            catGotoHouse = true;
        }
    }
}
