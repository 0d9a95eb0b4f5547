using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Linq;

/// <summary>
/// gameState runs 0 (waiting at start), then 1 (inside the maze), then 2 (mid point reached), then
/// back to 0. Points are hidden by zero scale, not by deactivation.
/// </summary>
public class ThLabyrinth_Main : MonoBehaviour
{
    public GameObject BackButton;
    private GameObject clone;
    private GameObject cloneT; //Timer 1 and 2 
    public GameObject cube;
    public GameObject Timer1;
    public GameObject Timer2;

    public GameObject startPoint;
    public GameObject endPoint;
    public GameObject midPoint;
    public GameObject hand;

    private int gameState;  //current game state 

    /// <summary>
    /// Selects the grid and hand size. 1 is 6x6 with cells of 1/3, 2 is 8x8 with cells of 1/4, 3 is
    /// 10x10 with cells of 0.2. Each grid spans 2 units.
    /// </summary>
    private int gameSetting = 1; //selected mode
    private Vector3 currentPosition = new Vector3(0f, 0f, 0f);

    private void Start()
    {
        Button backBtn = BackButton.GetComponent<Button>(); //get the game object from GameObject Button
        backBtn.onClick.AddListener(click_back); //call core function on the click

        //hide the end and middle points
        endPoint.transform.localScale = new Vector3(0.0f, 0.0f, 0.0f);
        midPoint.transform.localScale = new Vector3(0.0f, 0.0f, 0.0f);
        hand.GetComponent<ThLabyrinth_HandCollision>().SetHandCollisionTriggger(0);

        //player state
        gameState = 0;

        switch (gameSetting ){
            case 1: 
                hand.transform.localScale = new Vector3(0.064f, 0.064f, 0.064f);
                break;
            case 2:
                hand.transform.localScale = new Vector3(0.048f, 0.048f, 0.048f);
                // set mode 2
                break;
            case 3:
                hand.transform.localScale = new Vector3(0.028f, 0.028f, 0.028f);
                break;
            default:
                break;
        }

    }

    // Update is called once per frame
    private void Update()
    {
                // access hand collision script to see if game should update
            if(hand.GetComponent<ThLabyrinth_HandCollision>().GetHandCollisionTriggger() == 1){ //collision on start
                // Only state 0 builds a maze, so touching the start again while a round is running
                // does nothing.
                if(gameState == 0){ //first time colliding on start point
                    switch (gameSetting ){
                        case 1: 
                            placeMaze(6,6,0.33333f);
                            hand.transform.localScale = new Vector3(0.064f, 0.064f, 0.064f);
                            break;
                        case 2:
                            placeMaze(8, 8, 1f/4f);
                            hand.transform.localScale = new Vector3(0.048f, 0.048f, 0.048f);
                            break;
                        case 3:
                            placeMaze(10, 10, 0.2f);
                            hand.transform.localScale = new Vector3(0.028f, 0.028f, 0.028f);
                            break;
                        default:
                            placeMaze(6,6,0.33333f);
                            hand.transform.localScale = new Vector3(0.064f, 0.064f, 0.064f);
                            break;
                    }
                    gameState = 1; //player begins maze 
                    startPoint.transform.localScale = new Vector3(0.0f, 0.0f, 0.0f); //remove start point
                    // Clearing the code here stops the same contact from being handled again next
                    // frame.
                    hand.GetComponent<ThLabyrinth_HandCollision>().SetHandCollisionTriggger(0); //reset trigger
                    midPoint.transform.localScale = new Vector3(0.010f, 0.010f, 0.010f); //enable middle point
                }
            }
            if(hand.GetComponent<ThLabyrinth_HandCollision>().GetHandCollisionTriggger() == 2){ //collision on mid
                if(gameState == 1){ //player actually entered maze before coliding on middle point
                    midPoint.transform.localScale = new Vector3(0.0f, 0.0f, 0.0f); //remove middle point
                    endPoint.transform.localScale = new Vector3(0.015f, 0.015f, 0.015f); //add end point
                    gameState = 2; //player has reached midpoint (starters do not get midpoint)
                    hand.GetComponent<ThLabyrinth_HandCollision>().SetHandCollisionTriggger(0); //reset trigger
                }
            }
            // A wall contact only clears the code; it costs nothing.
            if(hand.GetComponent<ThLabyrinth_HandCollision>().GetHandCollisionTriggger() == 3 && currentPosition.x > -0.8f){ //collision on wall
                if(gameState == 2){ //player is near end point
                    hand.GetComponent<ThLabyrinth_HandCollision>().SetHandCollisionTriggger(0); //reset trigger
                }
            }
             if(hand.GetComponent<ThLabyrinth_HandCollision>().GetHandCollisionTriggger() == 4){ //collision on end
                // Finishing removes the maze and shows the start point again, so the next start
                // contact builds a new maze.
                if(gameState == 2){ //player completion of game and level up
                    endPoint.transform.localScale = new Vector3(0.0f, 0.0f, 0.0f); //delete end point
                    hand.GetComponent<ThLabyrinth_HandCollision>().SetHandCollisionTriggger(0); //reset trigger
                    deleteMaze(); //delete the current maze
                    gameState = 0; //set game state to starting position
                    startPoint.transform.localScale = new Vector3(0.015f, 0.015f, 0.015f); //make start point available to interact with again
                }
             }
    }

    public void click_back(){   //return to menu on button click
            SceneManager.LoadScene(Control.SceneNames.MainMenu);
    }

    /// <summary>
    /// Fills an m x n grid with cubes named "cube{j}_{i}", then carves a path from column 0 to
    /// column m-1 by destroying cubes found by those names. Cube centres are x = S*(j - m/2) + S
    /// and y = S*(i - n/2) + S/2; for m=6 and S=1/3, column 0 is at x ≈ -0.667 and column 5 at x =
    /// 1.0. deleteMaze finds cubes by the tag "Wall", not by name.
    /// </summary>
    private void placeMaze(int m, int n, float S){
        string new_direction = "";
        string direction = "right";
        int new_random = 0;
        int random = 0;
        int created = 1; //trigger for while loop
        int j = 0;
        int i = 0; //cube-position e
        int oj = 0; //old cube-Positions j 
        int oi= 0; //old cube-Positions i 

        j = 0;
        for (; j < m; j++)
            {
                i = 0;
                for (; i < n; i++)
                {
                    clone = Instantiate(cube, new Vector3(
                        S * (j-(((float)m)/2)) + S,
                        S*(i - (((float)n) / 2)) + S/2,
                        0),
                        Quaternion.identity);
                    clone.transform.localScale = new Vector3(S, S, S);
                    clone.name = "cube" + j.ToString() + "_" + i.ToString();
                }
            }

            // Random.Range with ints excludes the upper bound, so the entrance row is 1..n-2 and
            // the outer rows stay solid.
            i = Random.Range(1, n - 1);
            j = 0;

            //Window 1
            oj = j;
            oi = i;
            Destroy(GameObject.Find("cube" + j.ToString() + "_" + i.ToString())); //delete

            // For m=6 and S=1/3, Timer1 lands at x ≈ -1.083.
            cloneT = Instantiate(Timer1, new Vector3(
                        S * (j - (((float)m) / 2)) - S/4,
                        S * (i - (((float)n) / 2)) + S / 2,
                        0),
                        Quaternion.identity); //create the timer object at the entrance
            cloneT.transform.localScale = new Vector3(S/2, S, S); //scale it by cube-size, half as deep
            cloneT.name = "Timer1"; //give the clone its name

            // Moves the mid point to the entrance row's height, keeping its x and z.
            Vector3 t = midPoint.transform.position;   // Get the current position of GameObj
            midPoint.transform.position = new Vector3(t.x,
                S * (i - (((float)n) / 2)) + S / 2,
                t.z);  // Attach the new position to the object

            //Window 2
            j = 1;
            // Opening column 1 makes the first step a "right" step (j - oj = 1).
            Destroy(GameObject.Find("cube" + j.ToString() + "_" + i.ToString())); //delete

            while (created == 1)
            {
                // If the last step was undone by clamping, none of these match and the previous
                // direction carries over.
                if((j - oj) == -1) { new_direction = "left"; }
                if ((j - oj) == 1) { new_direction = "right"; }
                if ((i - oi) == 1) { new_direction = "up"; }
                if ((i - oi) == -1) { new_direction = "down"; }
                oj = j;
                oi = i; //save cube position
                direction = new_direction;
                // The value is a turn relative to the direction. Going right: -1 up, 0 straight, 1
                // down. Going up: 0 up, 1 right. Going down: -1 right, 0 down. j never decreases,
                // so the path always moves toward the exit.
                do
                {
                    // calculate a random number for the number of cubes
                    // to generate the shape of the wall.
                    switch (direction)
                    {
                        case "up": new_random = Random.Range(0, 2);
                                break;
                        case "down": new_random = Random.Range(-1, 1);
                                break;
                        default: new_random = Random.Range(-1, 2);
                                break;
                    }
                } while (random == new_random && new_random != 0);
                int old_random = random;
                random = new_random;

                if (direction == "left")
                {
                    switch (random)
                    {
                        case -1: i--;
                                break;
                        case 1: i++;
                                break;
                    }
                }
                if (direction == "right")
                {
                    switch (random)
                    {
                        case -1: i++;
                                break;
                        case 0: j++;
                                break;
                        case 1: i--;
                                break;
                    }
                }
                if (direction == "up")
                {
                    switch (random)
                    {
                        case 0: i++;
                                break;
                        case 1: j++;
                                break;
                    }
                }
                if (direction == "down")
                {
                    switch (random)
                    {
                        case -1: j++;
                                break;
                        case 0: i--;
                                break;
                    }
                }
                                                                    
                // Reaching the last column ends the carving. For m=6 and S=1/3, Timer2 lands at x
                // ≈ 1.083, and the end point takes the exit row's height.
                if (j >= m-1)
                {
                    j = m-1;
                    created = 0;

                    cloneT = Instantiate(Timer2, new Vector3(
                        S * (j - (((float)m) / 2)) + S + S/4,
                        S * (i - (((float)n) / 2)) + S / 2,
                        0),
                        Quaternion.identity); //create the timer object at the exit
                    cloneT.transform.localScale = new Vector3(S/2, S, S); //scale it by cube-size, half as deep
                    cloneT.name = "Timer2"; //give the clone its name


                    t = endPoint.transform.position;   // Get the current position of GameObj
                    endPoint.transform.position = new Vector3(t.x,
                        S * (i - (((float)n) / 2)) + S / 2,
                        t.z);  // Attach the new position to the object
                }
                // Keeps column 0 closed except at the entrance.
                if (j < 1)
                {
                    j = 1;
                }
                // Rows are kept within 1..n-2 so the outer rows stay walls. The turn is reverted
                // so the next repeat check compares against the last applied turn.
                if (i > n - 2)
                {
                    i = n - 2;
                    random = old_random;
                }
                if (i < 1)
                {
                    i = 1;
                    random = old_random;
                }
                Destroy(GameObject.Find("cube" + j.ToString() + "_" + i.ToString()));
            }
    }

    /// <summary>
    /// Removes cubes by the tag "Wall" and timers by their tags. Destroy is deferred, so the maze
    /// is still present until the frame ends.
    /// </summary>
    private void deleteMaze(){
                GameObject[] tagged = GameObject.FindGameObjectsWithTag("Wall");
                foreach (GameObject go in tagged)             // do not forget gameobject is the result
                {
                    GameObject.Destroy(go);
                }
                tagged = GameObject.FindGameObjectsWithTag("Timer1");
                foreach (GameObject go in tagged)             // do not forget gameobject is the result
                {
                    GameObject.Destroy(go);
                }
                tagged = GameObject.FindGameObjectsWithTag("Timer2");
                foreach (GameObject go in tagged)             // do not forget gameobject is the result
                {
                    GameObject.Destroy(go);
                }
    }

}
