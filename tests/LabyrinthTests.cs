using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Labyrinth prototype in its own scene: a 6 x 6 maze of cells 1/3 wide between x -0.83 and
    /// 1.17, the start point left of it, the mid point in column 0 and the end point in column 5.
    /// Nothing in the code moves the hand, so the test moves it, as the hand tracker would.
    /// </summary>
    public class LabyrinthTests : GameTest
    {
        private const float S = 1f / 3f;

        private Transform _hand;
        private Transform _start;
        private Transform _mid;
        private Transform _end;

        private void LoadLabyrinth()
        {
            Engine.RegisterScene("Labyrinth", () =>
            {
                ThLabyrinth_Main main = Add<ThLabyrinth_Main>("Labyrinth");
                main.BackButton = Add<Button>("Back").gameObject;
                main.cube = Engine.Prefab(new GameObject("Cube") { tag = "Wall" });
                main.cube.AddComponent<BoxCollider>();
                main.Timer1 = Engine.Prefab(new GameObject("Timer1") { tag = "Timer1" });
                main.Timer2 = Engine.Prefab(new GameObject("Timer2") { tag = "Timer2" });
                main.startPoint = Point("StartPoint", new Vector3(-1.3f, 0f, 0f), 0.015f);
                main.midPoint = Point("MidPoint", new Vector3(-2f / 3f, 0f, 0f), 0.010f);
                main.endPoint = Point("EndPoint", new Vector3(1f, 0f, 0f), 0.015f);
                main.hand = Add<ThLabyrinth_HandCollision>("Hand").gameObject;
                main.hand.AddComponent<SphereCollider>().isTrigger = true;
                main.hand.transform.position = new Vector3(-1.6f, 0f, 0f);
                _hand = main.hand.transform;
                _start = main.startPoint.transform;
                _mid = main.midPoint.transform;
                _end = main.endPoint.transform;
            });
            SceneManager.LoadScene("Labyrinth");
            Assert.True(Engine.RunUntil(() => GameObject.Find("Hand") != null, 5f));
            Engine.Step();
        }

        /// <summary>A marker that pulses around its shown size while it is shown.</summary>
        private static GameObject Point(string tag, Vector3 position, float size)
        {
            ThLabyrinth_Scaling point = Add<ThLabyrinth_Scaling>(tag);
            point.tag = tag;
            point.initScale = size;
            point.deltaScale = size / 5f;
            point.transform.position = position;
            point.transform.localScale = new Vector3(size, size, size);
            point.gameObject.AddComponent<SphereCollider>();
            return point.gameObject;
        }

        /// <summary>Moves the hand there in steps of 0.025 a frame.</summary>
        private void MoveHand(Vector3 target)
        {
            Assert.True(Engine.RunUntil(() =>
            {
                _hand.position = Vector3.MoveTowards(_hand.position, target, 0.025f);
                return _hand.position == target;
            }, 5f));
            Engine.RunFor(0.1f);
        }

        /// <summary>Puts the hand there at once.</summary>
        private void Touch(Vector3 position)
        {
            _hand.position = position;
            Engine.RunFor(0.1f);
        }

        private static Vector3 Cell(int j, int i) => new Vector3(S * (j - 3) + S, S * (i - 3) + S / 2, 0f);

        private static bool Open(int j, int i) => GameObject.Find("cube" + j + "_" + i) == null;

        private static int Walls() => GameObject.FindGameObjectsWithTag("Wall").Length;

        /// <summary>The open cells from the entrance in column 0 to the exit in column 5.</summary>
        private static List<(int j, int i)> PathThroughTheMaze()
        {
            int entrance = new List<int> { 0, 1, 2, 3, 4, 5 }.Find(i => Open(0, i));
            Dictionary<(int, int), (int, int)> from = new Dictionary<(int, int), (int, int)> { [(0, entrance)] = (-1, -1) };
            Queue<(int j, int i)> queue = new Queue<(int, int)>();
            queue.Enqueue((0, entrance));
            while (queue.Count > 0)
            {
                (int j, int i) cell = queue.Dequeue();
                if (cell.j == 5)
                {
                    List<(int, int)> path = new List<(int, int)>();
                    for ((int, int) c = cell; c != (-1, -1); c = from[c]) path.Insert(0, c);
                    return path;
                }
                foreach ((int dj, int di) in new[] { (1, 0), (-1, 0), (0, 1), (0, -1) })
                {
                    (int j, int i) next = (cell.j + dj, cell.i + di);
                    if (next.j >= 0 && next.j < 6 && next.i >= 0 && next.i < 6 && !from.ContainsKey(next) && Open(next.j, next.i))
                    {
                        from[next] = cell;
                        queue.Enqueue(next);
                    }
                }
            }
            return null;
        }

        [Fact]
        public void TouchingTheStartBuildsAMazeThatIsWalkedThroughTheMidPointToTheEndAndCleared()
        {
            LoadLabyrinth();
            Assert.Equal(0, Walls());
            Assert.Equal(0f, _mid.localScale.x);
            Assert.Equal(0f, _end.localScale.x);

            MoveHand(_start.position);
            Assert.Equal(0f, _start.localScale.x);
            Assert.True(_mid.localScale.x > 0f);
            Assert.NotNull(GameObject.Find("Timer1"));
            Assert.NotNull(GameObject.Find("Timer2"));
            Assert.Equal(0.064f, _hand.localScale.x);

            // The outer rows stay walls, column 0 is open only at the entrance, and the path leads
            // from there to column 5.
            for (int j = 0; j < 6; j++)
            {
                Assert.False(Open(j, 0));
                Assert.False(Open(j, 5));
            }
            List<(int j, int i)> path = PathThroughTheMaze();
            Assert.NotNull(path);
            Assert.Single(new List<int> { 1, 2, 3, 4 }.FindAll(i => Open(0, i)));
            Assert.Equal(Cell(0, path[0].i).y, _mid.position.y, 4);
            Assert.Equal(Cell(5, path[path.Count - 1].i).y, _end.position.y, 4);
            int walls = Walls();
            Assert.InRange(walls, 12, 36 - 6);

            // Into the entrance row, through the mid point (the end point shows), along the path.
            MoveHand(new Vector3(-1.3f, Cell(0, path[0].i).y, 0f));
            foreach ((int j, int i) in path)
            {
                MoveHand(Cell(j, i));
                if (j == 0)
                {
                    Assert.Equal(0f, _mid.localScale.x);
                    Assert.True(_end.localScale.x > 0f);
                }
            }

            // Reaching the end point clears the maze and shows the start again.
            Assert.Equal(0, Walls());
            Assert.Null(GameObject.Find("Timer1"));
            Assert.Null(GameObject.Find("Timer2"));
            Assert.Equal(0f, _end.localScale.x);
            Assert.True(_start.localScale.x > 0f);
        }

        [Fact]
        public void PointsCountOnlyInTheirOrderAndEachRoundBuildsOneMaze()
        {
            LoadLabyrinth();

            // The hidden mid and end points do nothing before the start.
            Touch(_mid.position);
            Touch(_end.position);
            Assert.Equal(0, Walls());
            Assert.Equal(0f, _end.localScale.x);

            Touch(_start.position);
            int walls = Walls();
            Assert.True(walls > 0);

            // The start again builds no second maze, and the end before the mid point ends nothing.
            Touch(new Vector3(-1.6f, 0f, 0f));
            Touch(_start.position);
            Assert.Equal(walls, Walls());
            Touch(_end.position);
            Assert.Equal(walls, Walls());
            Assert.Equal(0f, _end.localScale.x);

            Touch(_mid.position);
            Touch(_end.position);
            Assert.Equal(0, Walls());

            // The next round builds a new maze.
            Touch(new Vector3(-1.6f, 0f, 0f));
            Touch(_start.position);
            Assert.True(Walls() > 0);
            Assert.True(_mid.localScale.x > 0f);

            GameObject.Find("Back").GetComponent<Button>().onClick.Invoke();
            Assert.True(Engine.RunUntil(() => Screen("StartMenu") != null && GameObject.Find("Hand") == null, 2f));
        }
    }
}
