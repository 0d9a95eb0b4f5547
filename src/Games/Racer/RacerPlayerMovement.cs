/*
 * Steers and animates the racer car from tracked movement or keyboard input, and passes the
 * vertical input on to the spawner as a speed request. Each frame sets a target x, smooths the
 * offset from it with a 10-sample moving average, moves toward it, and tilts the car by the
 * smoothed offset. Collision and trigger callbacks handle landing, coins, obstacles, camera zones
 * and ramp jumps, and the grounded flag they set decides whether steering input is read.
 */
using UnityEngine;

namespace Games.Racer
{
    public class RacerPlayerMovement : MonoBehaviour
    {
        [SerializeField] private float _gainMultiplier = 13.5f;

        public RacerSpawnObjects spawn_script;

        [SerializeField] private bool grounded;
        [SerializeField] private Animator anim;
        public GameObject mainCamera;

        [SerializeField] private AudioClip crash_sound;
        [SerializeField] private AudioClip coin_sound;
        [SerializeField] private AudioClip jumpSound;

        public GameObject[] boomClouds;
        public GameObject MainScript;


        private bool startLanding = true;

        private AudioSource audio1;

        private float x_max_speed = 25f;

        
        // movement parameters
        private float jumpForce;

        [SerializeField] private GameObject frontWheels;
        [SerializeField] private GameObject backWheels;
        private float stationizedWheelsY;

        private GameObject currentBoomCloud;
        private float currentXPos;

        private float deltaPos;
        private float f_deltaPos;
        private float deltaAngle;

        private float currentYPos;

        // filter tools
        private float[] filter;
        private float filterSum = 0f;
        private int posFilter = 0;
        private int qSamples = 0;
        private int sizeFilter = 10;

        //Keyboard and joystick control
        private bool _keyboardMode = false;

        private void Awake() {
            audio1 = GetComponent<AudioSource>();
            // Wheels start lowered, as if in the air; SetGrounded lifts them on the first landing.
            frontWheels.transform.position -= new Vector3(0, 0.4f, 0);
            backWheels.transform.position -= new Vector3(0, 0.4f, 0);
            jumpForce = 10;
        }

        // Update is called once per frame
        void Update() {
            MoveCloud();
            MoveRacer();
        }

        void MoveCloud() {
            if (currentBoomCloud != null) {
                currentBoomCloud.transform.position -= new Vector3(0, 0f, 0.5f);
            }
        }

        void MoveRacer() {
            if (grounded) {
                if (_keyboardMode)
                {
                    // The axis value is added every frame, so holding a key keeps moving the
                    // target until the ±13.5 lane limit.
                    currentXPos += Input.GetAxis("Horizontal");
                    if (currentXPos > 13.5f) currentXPos = 13.5f;
                    if (currentXPos < -13.5f) currentXPos = -13.5f;
                }
                else
                {
                    Vector2 filteredPos = Control.LocationPointer.movement.filteredPosition;

                    // A gain of 13.5 maps input from -1 to 1 onto the same ±13.5 range the
                    // keyboard limits use.
                    currentXPos = filteredPos.x * _gainMultiplier;
                    currentYPos = filteredPos.y;
                }
            }

            // Positive when the car is right of its target, which is the direction it must move
            // left.
            deltaPos = this.transform.position.x - currentXPos;
            f_deltaPos = MovAverage(deltaPos);

            // A 0.02 dead band around the smoothed offset keeps the car from jittering at its
            // target; MoveTowards limits movement to 25 units per second.
            if ((f_deltaPos < -0.02f && this.transform.position.x <= 13.5f) || f_deltaPos > 0.02f && this.transform.position.x >= -13.5f){
                float step = x_max_speed * Time.deltaTime;
                this.transform.position = Vector3.MoveTowards(this.transform.position,
                                                              new Vector3(currentXPos, this.transform.position.y, this.transform.position.z),
                                                              step);
            }

            RotateCar();
            spawn_script.SetSpeed(currentYPos);

            // Keeps the car from sinking below height 1.6.
            if (this.transform.position.y < 1.6f) this.transform.position = new Vector3(this.transform.position.x, 1.6f, this.transform.position.z);
        }

        void RotateCar(){
            // - additionaly the car is rotation depend on car movement
            deltaAngle = f_deltaPos * 30;
            // Tilt is 30 degrees per unit of smoothed offset, up to 15: an offset of 0.3 gives 9
            // degrees, a yaw of -99, and the DrivesLeft animation.
            if (deltaAngle > 15f) deltaAngle = 15f;
            else if (deltaAngle < -15f) deltaAngle = -15f;
            
            this.transform.rotation = Quaternion.Euler(0, -90 - deltaAngle, 0);
            if (deltaAngle > 4f)
            {
                anim.SetBool("DrivesRight", false);
                anim.SetBool("DrivesLeft", true);
            }
            else if (deltaAngle < -4f)
            {
                anim.SetBool("DrivesRight", true);
                anim.SetBool("DrivesLeft", false);
            }
            else
            {
                anim.SetBool("DrivesLeft", false);
                anim.SetBool("DrivesRight", false);
            }
        }

        // Collisions:
        void OnCollisionEnter(Collision coll) {
            // Landing only counts when coming from the air, so repeated ground contacts do not
            // reset the wheels again.
            switch (coll.gameObject.tag)
            {
                case "Ground":
                    if (!grounded) {
                        SetGrounded();
                    }
                    break;
                case "Obstacle":
                    ObjectCollision(coll);
                    break;
                case "Coin":
                    PickUpCoin(coll);
                    break;
                default:
                    Debug.Log(string.Format("Object with tag {0} was hit.", coll.gameObject.tag));
                    break;
            }
        }

        private void PickUpCoin(Collision coll) {
            Destroy(coll.gameObject);
            spawn_script.CoinPickedUp();
            audio1.PlayOneShot(coin_sound, 1.0f);
        }

        private void ObjectCollision(Collision coll) {
            Destroy(coll.gameObject);
            spawn_script.TemporaryReduceSpeed();
            // A random explosion cloud appears 4 units up and 5 ahead, lying flat; MoveCloud
            // slides it back each frame until it is destroyed after 0.7 s.
            currentBoomCloud = Instantiate(boomClouds[Random.Range(0, boomClouds.Length)], this.transform.position + new Vector3(0, 4, 5), Quaternion.identity * Quaternion.Euler(-90,0,0));
            Destroy(currentBoomCloud, 0.7f);
            audio1.PlayOneShot(crash_sound, 1.0f);
        }


        void SetGrounded() 
        {   
            grounded = true;
            // The wheel height is taken at the first landing and reused on every later landing.
            if (startLanding)
            {
                stationizedWheelsY = frontWheels.transform.position.y + 0.25f;
                startLanding = false;
            }

            frontWheels.transform.position = new Vector3(frontWheels.transform.position.x, stationizedWheelsY, frontWheels.transform.position.z);
            backWheels.transform.position = new Vector3(backWheels.transform.position.x, stationizedWheelsY, backWheels.transform.position.z);
        }

        void OnTriggerEnter(Collider other) {

            //check if you have to change the angle of camera
            if (other.gameObject.tag == "LowerCamera") {
                mainCamera.GetComponent<RacerCameraMovement>().LowerCamera();
                return;
            }
            if (other.gameObject.tag == "NormalizeCamera") {
                mainCamera.GetComponent<RacerCameraMovement>().NormalizeCamera();
                return;
            }
            if (other.gameObject.tag == "RaiseCamera") {
                mainCamera.GetComponent<RacerCameraMovement>().RaiseCamera();
                return;
            }

            if (other.gameObject.tag == "Ramp" && grounded)
            {
                RacerLocationPointer.mainScript.AddScore(100);
                // Divided by the fixed step so the force applied over one physics step gives an
                // impulse of jumpForce; with a 0.02 s step that is 10 / 0.02 = 500.
                Vector3 jump = transform.up * this.jumpForce / Time.fixedDeltaTime;
                GetComponent<Rigidbody>().AddForce(jump);
                frontWheels.transform.position -= new Vector3(0, 0.4f, 0);
                backWheels.transform.position -= new Vector3(0, 0.4f, 0);
                grounded = false;
                audio1.PlayOneShot(jumpSound, 1.0f);
            }
        }

        void OnCollisionExit(Collision coll) {
            if (coll.gameObject.name == "Ground")
                grounded = false;
        }

        //Filtering functions:
        float MovAverage(float sample) {
            //no samples
            if (qSamples == 0) {
                // The buffer is created on the first call only; qSamples never returns to zero
                // afterwards.
                filter = new float[sizeFilter];
            }
            //adding the new value and keeping track of it
            filterSum += sample - filter[posFilter];
            // The running sum drops the value being overwritten and adds the new one.
            filter[posFilter++] = sample;
            //keep track of how many samples we've used so far
            if (posFilter > qSamples) qSamples = posFilter;
            //if we ran out of space we start to make circle
            posFilter %= sizeFilter;

            // Until the buffer fills it divides by the samples so far: samples 2 then 4 give 2 and
            // then 6 / 2 = 3.
            return filterSum / qSamples;
        }
    }
}
