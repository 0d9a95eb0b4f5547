/*
 * Records which tagged trigger the hand last entered as a code: StartPoint 1, MidPoint 2, Wall 3,
 * EndPoint 4. Other tags leave the code unchanged, and readers poll it and write 0 back to clear
 * it.
 */
using UnityEngine;

public class ThLabyrinth_HandCollision : MonoBehaviour
{
    /// <summary>
    /// Starts at 0, and only the latest entry counts.
    /// </summary>
    private int labyrinthCollisionTrigger; 
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "StartPoint")
            {
                labyrinthCollisionTrigger = 1;
            }
        if (other.gameObject.tag == "MidPoint")
            {
                labyrinthCollisionTrigger = 2;
            }
        if (other.gameObject.tag == "EndPoint")
            {
                labyrinthCollisionTrigger = 4;
            }
        if (other.gameObject.tag == "Wall")
            {
                labyrinthCollisionTrigger = 3;
            }
    }
    public void SetHandCollisionTriggger(int value) //function to set the variable
    {
        labyrinthCollisionTrigger = value; //set the variable
    }
    public int GetHandCollisionTriggger() //function to get the variable
    {
        return labyrinthCollisionTrigger; //return the variable
    }
}
