using System;
using UnityEngine;

/// <summary>
/// The Shark scene's main script: the direction the shark swims in and the score of what it
/// touches.
/// </summary>
public class ThShark_Main : MonoBehaviour
{
    /// <summary>
    /// 1 swims one way, -1 the other: it turns the shark's horizontal controls and the background's
    /// scroll.
    /// </summary>
    public int swimDirection = 1;

    [NonSerialized] public int score;

    public void AddScore(int score)
    {
        this.score += score;
    }
}
