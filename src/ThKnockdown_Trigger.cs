/*
 * Destroys any object tagged Obstacle or Enemy that enters this object's trigger collider and
 * ignores every other tag.
 */
using UnityEngine;

public class ThKnockdown_Trigger : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Obstacle")
        {
            Destroy(other.gameObject);
        }

        if (other.gameObject.tag == "Enemy")
        {
            Destroy(other.gameObject);
        }

    }
}
