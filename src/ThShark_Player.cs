/*
 * Drives the shark and its score. It moves only in keyboard mode, toggled by holding O and
 * pressing P, within y of ±1 and 0.05 beyond the lines. Every frame checkXLimits shows a line when
 * x leaves the band between -1.15 and -1.05 and deducts a point per second once 0.15 further out.
 * Trigger contacts change score through ThShark_Main.AddScore, and hazards start a blinking
 * invulnerability.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ThShark_Player : MonoBehaviour
{
    //Move the Shark within the confines of the game
    float BORDERS = 1f; //set the boarders for moving
    float XLIMIT = 0.05f; //x move limit, from line coordinates
    float speed = 2f;
    float[] showXpoint = new float[2] {-1.15f, -1.05f}; //lines coordinates (f. ex -1.1f, 1.1f)
    float damageOffset = 0.15f; //line coordinate offset distance
    float timeBetweenDecrease = 1f; //time between losing score if -1 for sec
    /// <summary>
    /// A penalty needs this countdown at or below 0 and refills it to timeBetweenDecrease, so a
    /// damage zone costs at most one point per second.
    /// </summary>
    private float nextScoreDecrease; //next score decrease for chekcing the time
    public bool invulnerable;
    [SerializeField]
    private GameObject forwardLine;
    [SerializeField]
    private GameObject backwardLine;
    [SerializeField]
    private GameObject mainScriptObject;

    //Variables for blinking when collides with a fish net/reef
    SpriteRenderer[] spriteRenderer;
    ThShark_Main mainScript;

    bool keyboardMode;

    private void Awake()
    {
        mainScript = mainScriptObject.GetComponent<ThShark_Main>();
        // Holds this object's renderer and those on its first two children, which must exist; the
        // blink toggles all three.
        spriteRenderer = new SpriteRenderer[3];
        spriteRenderer[0] = GetComponent<SpriteRenderer>(); 
        spriteRenderer[1] = this.transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>();
        spriteRenderer[2] = this.transform.GetChild(1).gameObject.GetComponent<SpriteRenderer>();
    }
    
    // Update is called once per frame
    void Update()
    {
        // GetKeyDown is true for one frame per press, so each P press while O is held flips the
        // mode once.
        if (Input.GetKey(KeyCode.O) && Input.GetKeyDown(KeyCode.P))
        {
            keyboardMode = !keyboardMode;
        }

        moveShark();
        // Runs whatever the mode, so the lines and penalties follow the shark's x however it got
        // there.
        checkXLimits();
    }

    void moveShark()
    {
        //when pressing a key "a" or "w", etc or arrow we have a -1 or +1 value multiply by deltatime as for after a jump check the next 
        if (keyboardMode)
            MoveWithKeyboard();
    }

    void MoveWithKeyboard()
    {
        float newY = transform.position.y + Input.GetAxis("Vertical") * speed * Time.deltaTime;
        // Horizontal input is signed by swimDirection: direction -1, axis +1, speed 2 and a 0.02 s
        // frame give a step of -0.04.
        float new_x = transform.position.x + mainScript.swimDirection * Input.GetAxis("Horizontal") * speed * Time.deltaTime;

        // For losing motion
        if (newY > BORDERS || newY < -BORDERS)
            newY = transform.position.y;
        // Restrict movement on beyond offset lines
        if (new_x > forwardLine.transform.position.x + XLIMIT)
            new_x = forwardLine.transform.position.x + XLIMIT;
        else if (new_x < backwardLine.transform.position.x - XLIMIT)
            new_x = backwardLine.transform.position.x - XLIMIT;

        // A vertical step that would leave [-1, 1] is dropped rather than clamped, so the shark
        // halts at its last in-bounds y.
        transform.position = new Vector3(new_x, newY, transform.position.z);

    }

    void checkXLimits()
    {
        //check x coordinates regarding the direction, if smth then decrease score (damage score)
        if (transform.position.x < showXpoint[1] && transform.position.x > showXpoint[0])
        {
            if (backwardLine.activeSelf)
                backwardLine.SetActive(false);
            if (forwardLine.activeSelf)
                forwardLine.SetActive(false);
        }
        else if (transform.position.x > showXpoint[1])
        {
            if (!forwardLine.activeSelf)
                forwardLine.SetActive(true);
            // Damage starts at -1.05 + 0.15 = -0.90, so at x -0.85 with the countdown spent one
            // point is lost; backward, it starts at -1.30.
            if (nextScoreDecrease <= 0 && transform.position.x > (showXpoint[1] + damageOffset))
            {
                mainScript.AddScore(-1);
                nextScoreDecrease = timeBetweenDecrease;
            }
        }
        else if (transform.position.x < showXpoint[0])
        {
            if (!backwardLine.activeSelf)
                backwardLine.SetActive(true);
            if (nextScoreDecrease <= 0 && transform.position.x < showXpoint[0] - damageOffset)
            {
                mainScript.AddScore(-1);
                nextScoreDecrease = timeBetweenDecrease;
            }
        }
        // Counts down in every branch, so after a long stay elsewhere the first penalty in a
        // damage zone comes at once.
        nextScoreDecrease -= Time.deltaTime;
    }

    /// <summary>
    /// Six 0.2 s steps: even steps hide the sprites and odd steps show them, so the shark blinks
    /// three times, ends visible and stays invulnerable for about 1.2 s.
    /// </summary>
    IEnumerator SetInvulnerable()
    {
        invulnerable = true;

        // Blink
        for (int i = 0; i < 6; i++)
        {
            if (i % 2 == 0)
            {
                for (int j = 0; j < spriteRenderer.Length; j++)
                {
                    spriteRenderer[j].enabled = false;
                }
            }
            else
            {
                for (int j = 0; j < spriteRenderer.Length; j++)
                {
                    spriteRenderer[j].enabled = true;
                }
            }
            yield return new WaitForSeconds(0.2f);
        }

        invulnerable = false;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        switch (other.tag)
        {
            case "Diver":
                mainScript.AddScore(25);
                break;
            case "Fish":
                mainScript.AddScore(3);
                break;
            case "Net":
                // Net keeps its collider, so touching it again after invulnerability costs another
                // 12, while Rock and LongNet disable theirs and count once.
                if (!invulnerable)
                {
                    mainScript.AddScore(-12);
                    StartCoroutine(SetInvulnerable());
                }
                break;
            case "Octopus":
                mainScript.AddScore(15);
                break;
            case "Seahorse":
                mainScript.AddScore(20);
                break;
            case "Starfish":
                mainScript.AddScore(7);
                break;
            case "Turtle":
                mainScript.AddScore(10);
                break;
            case "Rock":
                if (!invulnerable)
                {
                    mainScript.AddScore(-12);
                    other.gameObject.GetComponent<Collider2D>().enabled = false;
                    StartCoroutine(SetInvulnerable());
                }
                break;
            case "LongNet":
                if (!invulnerable)
                {
                    mainScript.AddScore(-12);
                    other.gameObject.GetComponent<Collider2D>().enabled = false;
                    StartCoroutine(SetInvulnerable());
                }
                break;
            default:
                break;
        }
    }
}
