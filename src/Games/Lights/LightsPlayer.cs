/*
 * Controls the player's drone: its position, tilt, propeller colour and engine sound. Update calls
 * MovementHandler every frame. That sets x from keyboard input or the filtered pointer and sets y
 * under the setupState and canControlY rules. It then records droneVelocity, recolours the
 * propellers and tilts the avatar. Activate brings the drone in: after 0.5 s it shows the avatar
 * and runs StartDrone for sound alongside FlyUp, which lifts the drone to y = 0 while setupState
 * holds y fixed. AllowYmovement builds the colour gradient and arms Y control, which FlyUp turns
 * on when it finishes. Hide drops the drone below view.
 */
using System.Collections;
using UnityEngine;

namespace Games.Lights
{
	public class LightsPlayer : MonoBehaviour
	{
		[SerializeField]
		AudioClip hoveringInTheAirSound;
		[SerializeField]
		AudioClip firstLiftOffSound;

		[SerializeField]
		AudioSource audioSourceOne;
		[SerializeField]
		AudioSource audioSourceTwo;

		[SerializeField]
		MeshRenderer[] propelerMaterials;

		[SerializeField]
		LightsImageSlicer imageSlicer;

		private Rigidbody2D rigidPlayer;

		private float deltaPosX;
		private float deltaPosY;

		private bool keyboardMode;
		private bool movePlayerY;
		private bool movePlayerX;

		private float oldXposition;

		private bool canControlY;
		private bool yAxisActivated;

		private GameObject playerAvatar;
		private GameObject simplePlayer;
		/// <summary>
		/// While this is true, MovementHandler keeps y where it is, so FlyUp and Hide can set it
		/// themselves.
		/// </summary>
		public bool setupState { get; set; } = true;

		public CircleCollider2D droneCollider => GetComponent<CircleCollider2D>();
		public Vector2 droneVelocity { get; private set; }

		private Gradient gradient;
		private float scoringLimit;

		private Vector2 oldPosition;
		private int oldFrame;

		private void Awake()
		{
			audioSourceOne.volume *= 1f;
			audioSourceTwo.volume *= 1f;
			oldXposition = 0f;
			playerAvatar = transform.GetChild(0).gameObject;
			// Children are taken by index, so the prefab must keep the avatar as child 0.
			simplePlayer = transform.GetChild(2).gameObject;
			rigidPlayer = GetComponent<Rigidbody2D>();
		}

		public IEnumerator Activate()
        {
			yield return new WaitForSeconds(0.5f);
			playerAvatar.SetActive(true);

			// Both coroutines run at once, so the lift-off sound plays while the drone rises.
			StartCoroutine(StartDrone());
			StartCoroutine(FlyUp());
		}

		/// <summary>
		/// Skips the rise: it turns on Y control and the hover loop at once and shows the next
		/// slice after 1.3 s.
		/// </summary>
		IEnumerator SimpleStart()
        {
			setupState = false;
			canControlY = true;
			yAxisActivated = true;

			audioSourceTwo.loop = true;
			audioSourceTwo.clip = hoveringInTheAirSound;
			audioSourceTwo.Play();
			yield return new WaitForSeconds(1.3f);

			StartCoroutine(imageSlicer.ShowNextSlice());
		}

		IEnumerator FlyUp()
        {
			setupState = true;

			yield return new WaitForSeconds(0.7f);

			// The drone rises 0.2 per physics step to -0.3, then 0.05 per step to 0, and each
			// stage is snapped to its exact height. From Hide's y = -7, that is about 34 fast
			// steps and 6 slow ones.
			while (transform.position.y < -0.3f)
            {
				transform.position = new Vector3(transform.position.x, transform.position.y + 0.2f, transform.position.z);
				yield return new WaitForFixedUpdate();
            }

			transform.position = new Vector3(transform.position.x, -0.3f, transform.position.z);

			while (transform.position.y < 0f)
			{
				transform.position = new Vector3(transform.position.x, transform.position.y + 0.05f, transform.position.z);
				yield return new WaitForFixedUpdate();
			}

			transform.position = new Vector3(transform.position.x, 0f, transform.position.z);

			setupState = false;
			// Y control starts only if AllowYmovement was called before this point.
			canControlY = yAxisActivated;
			StartCoroutine(imageSlicer.ShowNextSlice());
		}

        IEnumerator StartDrone()
        {
			audioSourceOne.clip = firstLiftOffSound;
			audioSourceOne.Play();

			// The hover loop starts on the second source 0.25 s before the lift-off clip ends, so
			// the two clips overlap.
			yield return new WaitForSeconds(audioSourceOne.clip.length - 0.25f);

			audioSourceTwo.loop = true;
			audioSourceTwo.clip = hoveringInTheAirSound;
			audioSourceTwo.Play();
		}

		private void Update()
		{
			MovementHandler();
		}

		/// <summary>
		/// These map the pointer's filtered position to world units. A pointer x of 0.5 gives x
		/// 4.6. Pointer y is clamped to ±5 before being multiplied by 5, so y stays within ±25.
		/// </summary>
		float _xGainModifier = 9.2f;
		float _yGainModifier = 5.0f;

		private void MovementHandler()
		{
			float x;
			if (keyboardMode)
			{
                float deltaX = Input.GetAxis("Horizontal") * gainx;
				x = transform.position.x + deltaX;
            }
			else
            {
				x = Control.LocationPointer.movement.filteredPosition.x * _xGainModifier;
			}

			float y;
			if (setupState)
			{
				y = transform.position.y;
			}
			else if (keyboardMode)
			{
				y = transform.position.y + Input.GetAxis("Vertical") * gainy;
			}
			else if (canControlY)
			{
				float pointerY = Control.LocationPointer.movement.filteredPosition.y;
				if (pointerY < -limitY)
                {
					pointerY = -limitY;
				}
				else if (pointerY > limitY)
                {
					pointerY = limitY;
				}

				y = pointerY * _yGainModifier;
			}
			else
            {
				y = 0f;
			}
			// z is always forced to 0.
			transform.position = new Vector3(x, y, 0f);

			// Change per frame, the unit of the 0.05 standing-still bound here and in LightsSegment.
			droneVelocity = ((Vector2)transform.position - oldPosition) / (Time.frameCount - oldFrame);
			oldPosition = transform.position;
			oldFrame = Time.frameCount;

			if (canControlY)
			{
				SetColorGradient();
			}

			// The per-frame change in x drives the tilt, and RotateDrone ignores changes under
			// 0.05.
			float speed = transform.position.x - oldXposition;
			oldXposition = transform.position.x;
			RotateDrone(speed);
		}

		/// <summary>
		/// Applies the deltas flagged by KeyboardMoveX and KeyboardMoveY along the transform's
		/// axes, scaled by 250 × deltaTime. It clears the flags so each request moves the drone
		/// once.
		/// </summary>
		private void ExecuteMoveWithKeyboard()
		{
			Vector2 newPosition = transform.position;
			bool posChanged = false;

			if (movePlayerX)
			{
				newPosition += (Vector2)transform.right * deltaPosX * Time.deltaTime * 250;
				movePlayerX = false;
				posChanged = true;
			}
			if (movePlayerY)
			{
				newPosition += (Vector2)transform.up * deltaPosY * Time.deltaTime * 250;
				movePlayerY = false;
				posChanged = true;
			}

			if (posChanged)
				transform.position = newPosition;
		}

		/// <summary>
		/// Reads the horizontal axis scaled by gainx and flags a move only when the bound test
		/// against limitX passes.
		/// </summary>
		private void KeyboardMoveX()
		{
			deltaPosX = Input.GetAxis("Horizontal") * gainx;

			if (deltaPosX > 0)
			{
				if ((rigidPlayer.transform.position.x - deltaPosX) < limitX)
				{
					movePlayerX = true;
				}
			}
			else if (deltaPosX < 0)
			{
				if ((rigidPlayer.transform.position.x - deltaPosX) > -limitX)
				{
					movePlayerX = true;
				}
			}
		}

		private void KeyboardMoveY()
		{
			deltaPosY = Input.GetAxis("Vertical") * gainy;

			if (deltaPosY > 0)
			{
				if ((rigidPlayer.transform.position.y - deltaPosY) < limitY)
				{
					movePlayerY = true;
				}
			}
			else if (deltaPosY < 0)
			{
				if ((rigidPlayer.transform.position.y - deltaPosY) > -limitY)
				{
					movePlayerY = true;
				}
			}

			if (canControlY)
			{
				SetColorGradient();
			}
		}

		private float gainx = .05f;
		private float gainy = .05f;

		private float limitX = 9;
		private float limitY = 5;

		/// <summary>
		/// Colour depends on |y| / scoringLimit: 0 is green, 1 is red, and Gradient.Evaluate clamps
		/// beyond that range. With a stored scoringLimit of 5, y = -2.5 gives 0.5, halfway between.
		/// The gradient is built in AllowYmovement, so this needs that call first.
		/// </summary>
		private void SetColorGradient()
		{
			Color playerColor;

			if (rigidPlayer.transform.position.y >= 0)
			{
				playerColor = gradient.Evaluate(rigidPlayer.transform.position.y / scoringLimit);
			}
			else
			{
				playerColor = gradient.Evaluate(-rigidPlayer.transform.position.y / scoringLimit);
			}

			for (int i = 0; i < propelerMaterials.Length; i++)
			{
				propelerMaterials[i].material.color = playerColor;
			}
		}

		public void AllowYmovement(float scoringLimit)
		{
			// A limit of 4 is stored as 5, so y = 4 evaluates at 0.8, and full red is reached only
			// at y = 5.
			this.scoringLimit = scoringLimit + 1;

			gradient = new Gradient();
			GradientColorKey[] gck = new GradientColorKey[2];
			gck[0].color = new Color(0.32f, 1.0f, 0.24f);
			gck[0].time = 0.0F;
			gck[1].color = new Color(1f, 0.2f, 0.15f);
			gck[1].time = 1.0F;

			GradientAlphaKey[] gak = new GradientAlphaKey[2];
			gak[0].alpha = 1.0F;
			gak[0].time = 0.0F;
			gak[1].alpha = 1.0F;
			gak[1].time = 1.0F;
			gradient.SetKeys(gck, gak);

			// Only arms Y control; canControlY takes this value at the end of FlyUp.
			yAxisActivated = true;
		}

		/// <summary>
		/// Rotates the drone based on the speed.
		/// </summary>
		private void RotateDrone(float speed)
		{
			if (Mathf.Abs(speed) < .05f)
			{
				speed = 0;
			}

			// Euler z in [0, 360) becomes a signed tilt: z 10 gives -10, and z 350 gives 10.
			// Rotating by a negative dir raises this value.
			float angle = playerAvatar.transform.rotation.eulerAngles.z;
			angle = (angle < 180) ? -angle : 360 - angle;

			// Rotates if drone is moved, or if it's not in its original position.
			float absAngle = Mathf.Abs(angle);
			bool isClockWise = false;
			bool rotate = false;
			float dir = -1.2f;

			if (speed > 0)
			{
				// Moves to right
				rotate = true;
			}
			else if (speed < 0)
			{
				// Moves to left
				dir = 1.2f;
				isClockWise = true;
				rotate = true;
			}
			else if (absAngle > 1)
			{
				// Returns to original position
				rotate = true;
				// The drone returns at 1.7 degrees per frame, slowing to 1.2 within 2 degrees. dir
				// is flipped when the tilt is positive, so the rotation always heads toward 0.
				dir = absAngle < 2 ? -1.2f : -1.7f;

				if (angle > 0)
				{
					isClockWise = true;
					dir = -dir;
				}
			}

			// Tilting stops once it reaches 30 degrees in the direction of motion.
			if (!rotate || ((isClockWise && angle <= -30) || (!isClockWise && angle >= 30)))
			{
				return;
			}

			playerAvatar.transform.Rotate(0, 0, dir);
			// Quaternion z is the sine of half the angle, so 0.01 is about 1.15 degrees. A single
			// 1.2 degree step gives about 0.0105 and is not snapped.
			if (Mathf.Abs(playerAvatar.transform.rotation.z) < .01f)
            {
				playerAvatar.transform.rotation = new Quaternion();
			}
		}

		public void Hide()
        {
			// Because setupState freezes y, the drone stays at -7 until FlyUp runs again, while x
			// still follows input.
			setupState = true;

			audioSourceOne.Stop();

			this.transform.position = new Vector3(this.transform.position.x, -7, this.transform.position.z);
			playerAvatar.SetActive(false);
		}
	}
}
