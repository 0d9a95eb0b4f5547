/*
 * Drives one dog in the ghost game from spawn to removal. Start records the world scale and calls
 * InitializeBeagle, which faces the dog by spawn side, picks a random costume and starts it
 * walking or skating. Update then moves the dog each frame according to beagleStatus. Trigger
 * contacts change that state: a Ghost scares it into running back, and a Trunk makes it howl for
 * 4.5 s before it turns and walks off. RunToRight sends it off to the right. Once it passes |x| >
 * 3.2 it is destroyed, and GhostMain is told of an escape only if the dog was never scared or sent
 * right.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Games.Ghost
{
    public class GhostBeagleMove : MonoBehaviour
    {
        /// <summary>
        /// Units per second. InitializeBeagle and the end of a howl reset it, and RunToRight
        /// triples it.
        /// </summary>
        private float beagleSpeed = .25f;
        private Vector3 initScale = new Vector3(0f,0f,0f);

        public GameObject Eyes1;
        public GameObject Eyes2;
        public GameObject Howl;

        public GameObject Cap;
        public GameObject Glasses;
        public GameObject Skate;
        public GameObject Leaves;
        public GameObject Leaves2;
        public GameObject Bush;

        /// <summary>
        /// Stays -1 until InitializeBeagle sets FOLLOW or SKATING. Update and OnTriggerEnter2D
        /// branch on it.
        /// </summary>
        private int beagleStatus = -1;
        private int FOLLOW = 1;
        private int HOWL = 2;
        private int RUN = 3;
        private int SKATING = 4;
        private int SKATINGRUN = 5;

        /// <summary>
        /// Costume code picked in InitializeBeagle. Only SKATE changes behaviour: it selects the
        /// skate animation and the skating speeds.
        /// </summary>
        private int beagleCover = -1;
        private int NOCOVER = 0;
        private int CAP = 1;
        private int LEAVES = 2;
        private int SKATE = 3;
        private int GLASSES = 4;
        private int BUSH = 5;

		private GhostMain main_script;
        /// <summary>
        /// This is -1 for a dog spawned left of zero and 1 otherwise. Walking moves by -side, so
        /// both start toward the centre. Running moves by +side, back the way the dog came.
        /// </summary>
        private int side = 1;
        private float howlTime;

		/// <summary>
		/// RunToRight clears this. Together with was_scared it decides whether leaving the screen
		/// counts as an escape.
		/// </summary>
		private bool can_escape = true;
		private bool was_scared;
		/// <summary>
		/// Set when the howl ends. From then on every trigger contact is ignored.
		/// </summary>
		private bool howled;

        public Animator animBeagle;

		AudioSource audio1;
		public AudioClip howlClip;
		public AudioClip barkClip;
		public AudioClip meowClip;


        public AudioMixerGroup mainMixerGroup;


        // Start is called before the first frame update
        void Start()
        {
            // Must come before InitializeBeagle, which faces the dog using initScale.x.
            initScale = transform.lossyScale;

            InitializeBeagle();
            howlTime = 0f;

            audio1 = GetComponent<AudioSource>();
            audio1.outputAudioMixerGroup = mainMixerGroup;
            main_script = GameObject.Find("MainScript").GetComponent<GhostMain>();
        }

        // Update is called once per frame
        void Update()
        {

            // Direction comes from side, not from the mirrored scale. Example: a dog spawned at x
            // = -3 (side -1) and following at 0.25 moves +0.25 per second. Running at 3 × 0.25, it
            // moves -0.75 per second.
            if (beagleStatus == FOLLOW)
            {
                transform.Translate((-beagleSpeed) * Time.deltaTime * side, 0f, 0f);
            }
            else if (beagleStatus == RUN)
            {
                transform.Translate(3.0f * beagleSpeed * Time.deltaTime * side, 0f, 0f);
            }
            else if (beagleStatus == SKATING)
            {
                // Skating moves at 1.4 times beagleSpeed: 0.5 from spawn gives 0.7 per second, and
                // 0.75 after a howl gives 1.05.
                transform.Translate((-1.4f) * beagleSpeed * Time.deltaTime * side, 0f, 0f);
            }
            else if (beagleStatus == SKATINGRUN)
            {
                transform.Translate(3.0f * beagleSpeed * Time.deltaTime * side, 0f, 0f);
            }


            if (beagleStatus == HOWL)
            {
                howlTime += Time.deltaTime;
                // After 4.5 s of howling the dog turns around and walks away. howled stops the
                // ghost or trunk from triggering it again.
                if (howlTime > 4.5f)
                {
					howled = true;

					// Flipping side reverses the walking direction, so the dog heads back toward
					// the edge it came from.
					side *= -1;
                    transform.localScale = new Vector3(-1f * transform.localScale.x, transform.localScale.y, transform.localScale.z);
                    Howl.SetActive(false);

                    if (beagleCover == SKATE)
                    {
                        // Animator speed is tied to movement speed here: 0.75 × 3 = 2.25 for
                        // skating, and 0.25 × 6 = 1.5 for walking.
                        beagleSpeed = 0.75f;
                        animBeagle.speed = beagleSpeed * 3f;
                        ResetTriggers();
                        animBeagle.SetTrigger("Skate");
                        beagleStatus = SKATING;
                    }
                    else
                    {
                        beagleSpeed = 0.25f;
                        animBeagle.speed = beagleSpeed * 6f;
                        ResetTriggers();
                        animBeagle.SetTrigger("Follow");
                        beagleStatus = FOLLOW;
                    }

                }
            }

            // Leaving either edge removes the dog. A scared dog, or one sent off by RunToRight, is
            // removed without counting as an escape.
            if (transform.position.x > 3.2 || transform.position.x < -3.2)
            {
				if (can_escape && !was_scared)
				{
					main_script.DogEscaped();
				}
				Destroy(this.gameObject);
            }
        }

        /// <summary>
        /// Toggles which of the two eye objects is shown. It is called once, when the ghost scares
        /// the dog.
        /// </summary>
        void SwitchEyes()
        {
            if (Eyes1.activeInHierarchy == true)
            {
                Eyes1.SetActive(false);
                Eyes2.SetActive(true);
            }
            else
            {
                Eyes1.SetActive(true);
                Eyes2.SetActive(false);
            }
        }

        /// <summary>
        /// Contacts are ignored while the dog runs and after a howl. A ghost touch scares the dog,
        /// even during a howl. A trunk touch starts the howl that Update times.
        /// </summary>
        void OnTriggerEnter2D(Collider2D other)
        {
            if (beagleStatus != RUN && beagleStatus != SKATINGRUN && !howled)
            {
                if (other.gameObject.tag == "Ghost")
                {
                    was_scared = true;
					main_script.UpdateScore (was_scared);
                    // With the box collider off, the dog gets no more trigger events, so it can be
                    // scared only once.
                    GetComponent<BoxCollider2D>().enabled = false;
                    Howl.SetActive(false);
                    SwitchEyes();
                    // The sprite is mirrored but side is kept, so the run goes against the walking
                    // direction.
                    transform.localScale = new Vector3(-1f * transform.localScale.x, transform.localScale.y, transform.localScale.z);

                    audio1.PlayOneShot(barkClip, 0.4f);

                    if (beagleCover == SKATE)
                    {
                        animBeagle.speed = beagleSpeed * 3f;
                        ResetTriggers();
                        animBeagle.SetTrigger("Skate");
                        beagleStatus = SKATINGRUN;
                    }
                    else
                    {
                        animBeagle.speed = beagleSpeed * 4f;
                        ResetTriggers();
                        animBeagle.SetTrigger("Run");
                        beagleStatus = RUN;
                    }
                }

                if (other.gameObject.tag == "Trunk")
                {
                    // The howl sets the animator speed directly to 0.5 rather than deriving it
                    // from beagleSpeed.
                    animBeagle.speed = 0.5f;
                    ResetTriggers();
                    animBeagle.SetTrigger("Hawl");
                    Howl.SetActive(true);
                    beagleStatus = HOWL;

                    audio1.PlayOneShot(howlClip, 0.7f);
                    audio1.PlayOneShot(meowClip, 1f);
                    main_script.DogHowled();
                }


            }
        }

        /// <summary>
        /// Each call triples the current beagleSpeed. From walking, 0.25 becomes 0.75 and RUN moves
        /// 2.25 per second to the right. From skating, 0.5 becomes 1.5 and SKATINGRUN moves 4.5 per
        /// second. Scale x is set from initScale rather than flipped, so the facing does not depend
        /// on the spawn side.
        /// </summary>
        public void RunToRight()
        {
			// When the dog later leaves the screen, removal skips DogEscaped.
			can_escape = false;

            beagleSpeed = 3.0f * beagleSpeed;
            side = 1;
            transform.localScale = new Vector3(-1f * initScale.x, transform.localScale.y, transform.localScale.z);

            if (beagleCover == SKATE)
            {
                animBeagle.speed = beagleSpeed * 3f;
                ResetTriggers();
                animBeagle.SetTrigger("Skate");
                beagleStatus = SKATINGRUN;
            }
            else
            {
                animBeagle.speed = beagleSpeed * 2f;
                ResetTriggers();
                animBeagle.SetTrigger("Run");
                beagleStatus = RUN;
            }
        }

        /// <summary>
        /// Runs once, from Start. Random.Range(0, 7) returns 0 to 6, and both 0 and 1 give NOCOVER,
        /// so an uncovered dog is twice as likely as each single costume.
        /// </summary>
        void InitializeBeagle()
        {
            if (transform.position.x < 0f)
            {
                side = -1;
            } else
            {
                side = 1;
            }
            transform.localScale = new Vector3(initScale.x * side, transform.localScale.y, transform.localScale.z);

            Eyes1.SetActive(true);
            Eyes2.SetActive(false);
            Howl.SetActive(false);
            GetComponent<BoxCollider2D>().enabled = true;

            switch (Random.Range(0, 7))
            {
                case 1:
                    beagleCover = NOCOVER;
                    break;
                case 2:
                    beagleCover = CAP;
                    break;
                case 3:
                    beagleCover = LEAVES;
                    break;
                case 4:
                    beagleCover = SKATE;
                    break;
                case 5:
                    beagleCover = BUSH;
                    break;
                case 6:
                    beagleCover = GLASSES;
                    break;
                default:
                    beagleCover = NOCOVER;
                    break;
            }
            // Every costume object is hidden first, so only the chosen one ends up active.
            Cap.SetActive(false);
            Glasses.SetActive(false);
            Skate.SetActive(false);
            Leaves.SetActive(false);
            Leaves2.SetActive(false);
            Bush.SetActive(false);
            // Skaters start at 0.5 with the skate animation. Every other cover walks at 0.25 with
            // the follow animation.
            if (beagleCover == SKATE)
            {
                Skate.SetActive(true);
                beagleSpeed = 0.5f;
                animBeagle.speed = beagleSpeed * 3f;
                ResetTriggers();
                animBeagle.SetTrigger("Skate");
                beagleStatus = SKATING;
            }
            else if (beagleCover == CAP)
            {
                Cap.SetActive(true);
                beagleSpeed = 0.25f;
                animBeagle.speed = beagleSpeed * 6f;
                ResetTriggers();
                animBeagle.SetTrigger("Follow");
                beagleStatus = FOLLOW;
            }
            else if (beagleCover == GLASSES)
            {
                Glasses.SetActive(true);
                beagleSpeed = 0.25f;
                animBeagle.speed = beagleSpeed * 6f;
                ResetTriggers();
                animBeagle.SetTrigger("Follow");
                beagleStatus = FOLLOW;
            }
            else if (beagleCover == LEAVES)
            {
                Leaves.SetActive(true);
                Leaves2.SetActive(true);
                beagleSpeed = 0.25f;
                animBeagle.speed = beagleSpeed * 6f;
                ResetTriggers();
                animBeagle.SetTrigger("Follow");
                beagleStatus = FOLLOW;
            }
            else if (beagleCover == BUSH)
            {
                Bush.SetActive(true);
                beagleSpeed = 0.25f;
                animBeagle.speed = beagleSpeed * 6f;
                ResetTriggers();
                animBeagle.SetTrigger("Follow");
                beagleStatus = FOLLOW;
            }
            else
            {
                beagleSpeed = 0.25f;
                animBeagle.speed = beagleSpeed * 6f;
                ResetTriggers();
                animBeagle.SetTrigger("Follow");
                beagleStatus = FOLLOW;
            }
        }

        /// <summary>
        /// Clears every trigger the dog uses before a new one is set. This stops a trigger left
        /// pending from an earlier state from firing a stale transition.
        /// </summary>
        void ResetTriggers()
        {
            animBeagle.ResetTrigger("Idle");
            animBeagle.ResetTrigger("Follow");
            animBeagle.ResetTrigger("Run");
            animBeagle.ResetTrigger("Skate");
            animBeagle.ResetTrigger("Hawl");
        }
    }
}
