/*
 * Drives the shark prototype end to end from simulated keyboard input. Each test builds its scene
 * through LoadShark, switches on the keyboard mode, then swims the shark vertically through
 * trigger creatures or sideways out of its band. It then checks the score, the blinking, which
 * lines are shown and the background scroll. The scene builder fills the fixture fields, so they
 * can be used only after LoadShark has loaded the scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Shark prototype in its own scene (ScenarioInformation has none for it), played from the
    /// keyboard: the shark swims in a band at x -1.15..-1.05 between its lines at -0.9 and -1.3.
    /// </summary>
    public class SharkTests : GameTest
    {
        private ThShark_Main _main;
        private ThShark_Player _shark;
        private Material _sea;
        private GameObject _forwardLine;
        private GameObject _backwardLine;

        /// <summary>The scene with the creatures (tag, height) in the shark's way at x -1.1.</summary>
        private void LoadShark(params (string tag, float y)[] creatures)
        {
            Engine.RegisterScene("Shark", () =>
            {
                GameObject main = new GameObject("GameScript");
                _main = main.AddComponent<ThShark_Main>();

                _sea = new Material { name = "Sea" };
                // The nonzero starting y offset lets the tests see that scrolling changes only x,
                // and that disabling the background returns the offset to this value.
                _sea.SetTextureOffset("_MainTex", new Vector2(0f, 0.25f));
                ThShark_BackgroundOffset background = Add<ThShark_BackgroundOffset>("Background");
                background.gameObject.AddComponent<MeshRenderer>().sharedMaterial = _sea;
                background.gameScript = main;

                GameObject shark = new GameObject("Shark");
                shark.transform.position = new Vector3(-1.1f, -0.9f, 0f);
                shark.AddComponent<SpriteRenderer>();
                // The shark and every creature share x −1.1 and 0.1-unit colliders, so swimming
                // vertically passes straight through each creature.
                shark.AddComponent<BoxCollider2D>().size = new Vector2(0.1f, 0.1f);
                Add<SpriteRenderer>("Fin", shark.transform);
                Add<SpriteRenderer>("Tail", shark.transform);
                shark.AddComponent<ThShark_Rotate>();
                _shark = shark.AddComponent<ThShark_Player>();
                SpriteRenderer forward = Add<SpriteRenderer>("ForwardLine");
                forward.transform.position = new Vector3(-0.9f, 0f, 0f);
                SpriteRenderer backward = Add<SpriteRenderer>("BackwardLine");
                backward.transform.position = new Vector3(-1.3f, 0f, 0f);
                _forwardLine = forward.gameObject;
                _backwardLine = backward.gameObject;
                Set(_shark, "forwardLine", _forwardLine);
                Set(_shark, "backwardLine", _backwardLine);
                Set(_shark, "mainScriptObject", main);

                Add<ThShark_Bubble>("Bubble").transform.position = new Vector3(-0.5f, 0f, 0f);

                foreach ((string tag, float y) in creatures)
                {
                    BoxCollider2D creature = Add<BoxCollider2D>(tag);
                    creature.tag = tag;
                    creature.isTrigger = true;
                    creature.size = new Vector2(0.1f, 0.1f);
                    creature.transform.position = new Vector3(-1.1f, y, 0f);
                }
            });
            SceneManager.LoadScene("Shark");
            // Waits up to 5 s for the scene to appear, then steps once more so the scene has a
            // frame before any input arrives.
            Assert.True(Engine.RunUntil(() => GameObject.Find("Shark") != null, 5f));
            Engine.Step();
        }

        /// <summary>Holding O and pressing P switches the keyboard mode on or off.</summary>
        private static void ToggleKeyboardMode()
        {
            // Each key change gets its own step, so O is seen as held before P is pressed, and
            // released only afterwards.
            Input.HoldKey(KeyCode.O);
            Engine.Step();
            Input.PressKey(KeyCode.P);
            Engine.Step();
            Input.ReleaseKey(KeyCode.O);
            Engine.Step();
        }

        /// <summary>Swims up or down (Vertical axis) until the shark has passed that height.</summary>
        private void SwimTo(float y)
        {
            // The direction is the sign of the remaining distance, and the wait ends once the
            // shark is at or past y. For example, going from −0.9 to −0.5 sets the axis to +1 and
            // stops at y ≥ −0.5. Mathf.Sign returns 1 for zero, so a target at the current height
            // ends at once.
            float direction = Mathf.Sign(y - _shark.transform.position.y);
            Input.SetAxis("Vertical", direction);
            Assert.True(Engine.RunUntil(() => (_shark.transform.position.y - y) * direction >= 0f, 3f));
            Input.SetAxis("Vertical", 0f);
            // Clearing the axis and running briefly lets the shark settle before the caller checks
            // its state.
            Engine.RunFor(0.1f);
        }

        private void WaitForBlinkEnd() => Assert.True(Engine.RunUntil(() => !_shark.invulnerable, 2f));

        /// <summary>
        /// The shark's own renderer counts along with the fin and tail, so the shark is visible
        /// only when none of its sprites is turned off.
        /// </summary>
        private bool SharkVisible() => System.Array.TrueForAll(_shark.GetComponentsInChildren<SpriteRenderer>(), r => r.enabled);

        [Fact]
        public void TheSharkScoresWhatItTouchesAndARockCostsAndBlinks()
        {
            LoadShark(("Fish", -0.6f), ("Diver", -0.4f), ("Octopus", -0.2f), ("Seahorse", 0.1f), ("Starfish", 0.3f), ("Turtle", 0.5f), ("Rock", 0.9f));
            GameObject bubble = GameObject.Find("Bubble");

            // Without the keyboard mode the keys do not move the shark.
            Input.SetAxis("Vertical", 1f);
            Engine.RunFor(0.2f);
            Assert.Equal(-0.9f, _shark.transform.position.y, 4);

            ToggleKeyboardMode();
            Assert.True(Engine.RunUntil(() => _shark.transform.position.y > -0.7f, 1f));
            Engine.RunFor(0.15f);
            // While swimming up the shark leans to 4 degrees; it is back at 0 once it has stopped.
            Assert.Equal(4f, _shark.transform.eulerAngles.z, 2);
            Assert.True(Engine.RunUntil(() => _shark.invulnerable, 2f));
            // The six gains add up to 80, less the rock's 12, giving 68. The rock's collider is
            // disabled once it has cost.
            Assert.Equal(3 + 25 + 15 + 20 + 7 + 10 - 12, _main.score);
            Assert.False(GameObject.Find("Rock").GetComponent<Collider2D>().enabled);
            Assert.InRange(bubble.transform.position.y, 0.05f, 0.2f);

            // It stops below the top border and blinks for 1.2 s, ending visible.
            Assert.True(Engine.RunUntil(() => !SharkVisible(), 0.5f));
            WaitForBlinkEnd();
            Assert.True(SharkVisible());
            Assert.InRange(_shark.transform.position.y, 0.9f, 1f);
            Assert.Equal(0f, _shark.transform.eulerAngles.z, 2);
            Assert.Equal(3 + 25 + 15 + 20 + 7 + 10 - 12, _main.score);

            // The background scrolls with time in the swim direction; the bubble goes 0.2 above its start.
            Vector2 offset = _sea.GetTextureOffset("_MainTex");
            // The offset advances by 0.05 per second of game time, wrapped into 0..1, while y
            // keeps the 0.25 set at load.
            Assert.Equal(Mathf.Repeat(Time.time * 0.05f, 1f), offset.x, 2);
            Assert.Equal(0.25f, offset.y);
            Assert.True(Engine.RunUntil(() => bubble == null, 2.5f));
        }

        [Fact]
        public void NetsCostAgainAfterTheBlinkRocksAndLongNetsOnlyOnce()
        {
            LoadShark(("Net", -0.5f), ("Rock", -0.3f), ("LongNet", 0.1f));
            ToggleKeyboardMode();
            Collider2D rock = GameObject.Find("Rock").GetComponent<Collider2D>();
            Collider2D longNet = GameObject.Find("LongNet").GetComponent<Collider2D>();

            SwimTo(-0.5f);
            // Each costly touch takes 12 points and starts the blink.
            Assert.Equal(-12, _main.score);
            Assert.True(_shark.invulnerable);

            // Touched while blinking: no cost, and the rock stays.
            SwimTo(-0.3f);
            Assert.Equal(-12, _main.score);
            Assert.True(rock.enabled);
            WaitForBlinkEnd();

            // Once the blink is over the same net costs again, so a hit does not disable a net.
            SwimTo(-0.5f);
            Assert.Equal(-24, _main.score);
            WaitForBlinkEnd();

            SwimTo(-0.3f);
            Assert.Equal(-36, _main.score);
            Assert.False(rock.enabled);
            WaitForBlinkEnd();

            SwimTo(0.1f);
            Assert.Equal(-48, _main.score);
            Assert.False(longNet.enabled);
            WaitForBlinkEnd();

            // Going back through the disabled rock and long net costs nothing and starts no blink.
            SwimTo(-0.3f);
            SwimTo(0.1f);
            Assert.Equal(-48, _main.score);
            Assert.True(SharkVisible());
        }

        [Fact]
        public void LeavingTheBandShowsItsLineAndPastTheOffsetCostsAPointASecond()
        {
            LoadShark();
            ToggleKeyboardMode();
            Assert.False(_forwardLine.activeSelf);
            Assert.False(_backwardLine.activeSelf);

            // From x −1.1, crossing −1.04 leaves the band's right edge. The forward line shows on
            // the next frame, but no point is taken yet.
            Input.SetAxis("Horizontal", 1f);
            Assert.True(Engine.RunUntil(() => _shark.transform.position.x > -1.04f, 1f));
            Engine.Step();
            Assert.True(_forwardLine.activeSelf);
            Assert.Equal(0, _main.score);
            // The first point is taken only once the shark is beyond the forward line at −0.9.
            Assert.True(Engine.RunUntil(() => _main.score == -1, 1f));
            Assert.True(_shark.transform.position.x > -0.9f);
            // After −1, 2.5 more seconds take two more points, one per full second, reaching −3.
            // Meanwhile the shark is held at −0.85, which is 0.05 past the line.
            Engine.RunFor(2.5f);
            Assert.Equal(-3, _main.score);
            Assert.Equal(-0.85f, _shark.transform.position.x, 4);

            // Back in the band both lines hide; a second later, past the other offset, the cost is at once.
            Input.SetAxis("Horizontal", -1f);
            Assert.True(Engine.RunUntil(() => _shark.transform.position.x < -1.1f, 1f));
            Input.SetAxis("Horizontal", 0f);
            Engine.RunFor(1f);
            Assert.False(_forwardLine.activeSelf);
            Assert.False(_backwardLine.activeSelf);
            Assert.Equal(-3, _main.score);
            Input.SetAxis("Horizontal", -1f);
            // Crossing −1.31 puts the shark past the backward line at −1.3, and one step later the
            // score is already −4. The shark then stops at −1.35, 0.05 past the line as on the
            // other side, and no further point is taken within half a second.
            Assert.True(Engine.RunUntil(() => _shark.transform.position.x < -1.31f, 1f));
            Engine.Step();
            Assert.True(_backwardLine.activeSelf);
            Assert.Equal(-4, _main.score);
            Engine.RunFor(0.5f);
            Assert.Equal(-1.35f, _shark.transform.position.x, 4);
            Assert.Equal(-4, _main.score);
        }

        [Fact]
        public void SwimmingTheOtherWayTurnsTheControlsAndTheScroll()
        {
            LoadShark();
            ToggleKeyboardMode();
            // With the swim direction reversed, a positive Horizontal input moves the shark left
            // of its start, and the texture offset runs negative.
            _main.swimDirection = -1;

            Input.SetAxis("Horizontal", 1f);
            Engine.RunFor(0.1f);
            Assert.True(_shark.transform.position.x < -1.1f);
            Assert.Equal(Mathf.Repeat(-Time.time * 0.05f, 1f), _sea.GetTextureOffset("_MainTex").x, 2);

            // Disabling the background puts its material offset back to the value set at load.
            GameObject.Find("Background").SetActive(false);
            Assert.Equal(new Vector2(0f, 0.25f), _sea.GetTextureOffset("_MainTex"));
        }
    }
}
