/*
 * Tracks which of nine tagged target points the cursor's 2D trigger overlaps, as 0 to 8, or -1 for
 * none. It also drives a fill amount on the sprite's material.
 */
using UnityEngine;

public class LimitsOfStabilityCursor : MonoBehaviour
{
    [SerializeField] private SpriteRenderer _sprite;
    private int current_point = -1;
    private void OnTriggerStay2D(Collider2D other)
    {
        // Each stay callback overwrites the index, so touching any collider without a Point tag
        // resets it to -1.
        switch (other.gameObject.tag)
        {
            case "Point0":
                current_point = 0;
                break;
            case "Point1":
                current_point = 1;
                break;
            case "Point2":
                current_point = 2;
                break;
            case "Point3":
                current_point = 3;
                break;
            case "Point4":
                current_point = 4;
                break;
            case "Point5":
                current_point = 5;
                break;
            case "Point6":
                current_point = 6;
                break;
            case "Point7":
                current_point = 7;
                break;
            case "Point8":
                current_point = 8;
                break;
            default:
                current_point = -1;
                break;
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        // Leaving any collider clears the index, even while another point still overlaps, until
        // that point's next stay callback.
        current_point = -1;
    }

    public int GetPointCollision()
    {
        return current_point;
    }

    public void SetCursorFill(float fillPercentage)
    {
        _sprite.material.SetFloat("_FillAmount", Mathf.Clamp01(fillPercentage));
    }

    /// <summary>
    /// Fill is a fraction of maxFill, clamped to 0..1; for example, 3 of 4 gives 0.75.
    /// </summary>
    public void SetCursorFill(float fill, float maxFill)
    {
        _sprite.material.SetFloat("_FillAmount", Mathf.Clamp01(fill / maxFill));
    }
}
