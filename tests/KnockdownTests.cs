using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Knockdown prototype in its own scene: the field of pieces from z 1.0 on, the camera, and
    /// the cursor (a small trigger ball with ThKnockdown_Trigger) steered by the keyboard axes.
    /// </summary>
    public class KnockdownTests : GameTest
    {
        private ThKnockdown_Main _main;
        private Transform _cursor;
        private Transform _camera;
        private Material _grey;

        /// <summary>The scene; the small pieces of the given index get that tag instead of "Obstacle".</summary>
        private void LoadKnockdown(int otherSmall = -1, string otherTag = null)
        {
            Engine.RegisterScene("Knockdown", () =>
            {
                _main = Add<ThKnockdown_Main>("Knockdown");
                _main.game_camera = Add<Camera>("Camera").gameObject;
                _main.game_camera.transform.position = new Vector3(0f, 1f, -1f);
                _main.cursor = Add<ThKnockdown_Trigger>("Cursor").gameObject;
                _main.cursor.AddComponent<Rigidbody>().useGravity = false;
                _main.cursor.AddComponent<SphereCollider>().isTrigger = true;
                _main.cursor.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                _grey = new Material { name = "Grey" };
                _main.objectsPrefabs_Small = Pieces("Small", 0.05f, otherSmall, otherTag);
                _main.objectsPrefabs_Medium = Pieces("Medium", 0.1f);
                _main.objectsPrefabs_Large = Pieces("Large", 0.2f);
                _main.red_material = new Material { name = "Red" };
                _cursor = _main.cursor.transform;
                _camera = _main.game_camera.transform;
            });
            SceneManager.LoadScene("Knockdown");
            Assert.True(Engine.RunUntil(() => GameObject.Find("Cursor") != null, 5f));
            Engine.Step();
        }

        /// <summary>Six cubes of that size standing on the floor.</summary>
        private GameObject[] Pieces(string name, float size, int other = -1, string otherTag = null)
        {
            GameObject[] pieces = new GameObject[6];
            for (int i = 0; i < pieces.Length; i++)
            {
                pieces[i] = Engine.Prefab(new GameObject(name + i) { tag = i == other ? otherTag : "Obstacle" });
                pieces[i].AddComponent<MeshRenderer>().sharedMaterial = _grey;
                pieces[i].AddComponent<BoxCollider>();
                pieces[i].transform.position = new Vector3(0f, size / 2, 0f);
                pieces[i].transform.localScale = new Vector3(size, size, size);
            }
            return pieces;
        }

        private static GameObject[] Tagged(string tag) => GameObject.FindGameObjectsWithTag(tag);

        [Fact]
        public void TheFieldScrollsTheCursorFollowsTheKeysAndItsTriggerRemovesThePiecesItMeets()
        {
            LoadKnockdown();

            // 8 x 8 small, 4 x 4 medium or 2 x 2 large pieces per cell, and the single large ones;
            // type 1 pieces are red enemies.
            GameObject[] enemies = Tagged("Enemy");
            Assert.Equal(7 * 64 + 16 + 24, enemies.Length);
            Assert.Equal(208 + 176 + 48 + 304 + 144 + 256 + 208 + 260, Tagged("Obstacle").Length);
            Assert.All(enemies, e => Assert.Same(_main.red_material, e.GetComponent<MeshRenderer>().sharedMaterial));
            Assert.All(Tagged("Obstacle"), o => Assert.Same(_grey, o.GetComponent<MeshRenderer>().sharedMaterial));

            // The camera moves forward 0.2 a second of physics time; the cursor keeps up, at the height of 0.05.
            float cameraStart = _camera.position.z;
            float timeStart = Time.fixedTime;
            Input.SetAxis("Horizontal", 0.5f);
            Engine.RunFor(1f);
            float scrolled = _camera.position.z - cameraStart;
            Assert.Equal(0.2f * (Time.fixedTime - timeStart), scrolled, 2);
            Assert.Equal(0.5f, _cursor.position.x, 1);
            Assert.Equal(_camera.position.z + 1f, _cursor.position.z, 1);
            Assert.Equal(0.05f, _cursor.position.y, 4);

            // Forward into row 2 at x 0.5 (grey obstacles), then right into x 0.9 (enemies).
            int obstacles = Tagged("Obstacle").Length;
            Input.SetAxis("Vertical", 1f);
            Engine.RunFor(1f);
            Assert.True(Tagged("Obstacle").Length < obstacles);
            Assert.Equal(enemies.Length, Tagged("Enemy").Length);
            Input.SetAxis("Horizontal", 0.9f);
            Engine.RunFor(0.5f);
            Assert.True(Tagged("Enemy").Length < enemies.Length);
            Assert.Equal(2f, _cursor.position.z - _camera.position.z, 1);

            // Nothing is left where the cursor is.
            Vector3 c = _cursor.position;
            Assert.DoesNotContain(Tagged("Obstacle"), o => Math.Abs(o.transform.position.x - c.x) < 0.05f && Math.Abs(o.transform.position.z - c.z) < 0.05f);
            Assert.DoesNotContain(Tagged("Enemy"), o => Math.Abs(o.transform.position.x - c.x) < 0.05f && Math.Abs(o.transform.position.z - c.z) < 0.05f);
        }

        [Fact]
        public void TheCursorSettlesOnItsTargetWhenAPhysicsStepSpansTwoFrames()
        {
            LoadKnockdown();
            Time.fixedDeltaTime = 1f / 30f;
            try
            {
                Input.SetAxis("Horizontal", 0.5f);
                Engine.RunFor(1.5f);
                Assert.Equal(0.5f, _cursor.position.x, 1);
                Assert.Equal(_camera.position.z + 1f, _cursor.position.z, 1);
            }
            finally
            {
                Time.fixedDeltaTime = 0.02f;
            }
        }

        [Fact]
        public void TheTriggerPassesPiecesThatAreNeitherObstaclesNorEnemies()
        {
            // Small[3] fills row 2 at columns 1 and 3 and row 12 at column 1 as plain pieces, and
            // row 2 at column 4 and row 11 at column 1 as enemies.
            LoadKnockdown(3, "Untagged");
            int untagged = Array.FindAll(GameObject.FindGameObjectsWithTag("Untagged"), g => g.name == "Small3(Clone)").Length;
            Assert.Equal(3 * 64, untagged);
            int enemies = Tagged("Enemy").Length;

            Input.SetAxis("Horizontal", 0.5f);
            Input.SetAxis("Vertical", 1f);
            Engine.RunFor(1f);
            Input.SetAxis("Horizontal", 0.9f);
            Engine.RunFor(0.5f);
            Assert.Equal(untagged, Array.FindAll(GameObject.FindGameObjectsWithTag("Untagged"), g => g.name == "Small3(Clone)").Length);
            Assert.True(Tagged("Enemy").Length < enemies);
        }
    }
}
