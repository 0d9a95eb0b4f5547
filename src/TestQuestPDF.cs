/*
 * Start has an empty body, so the component performs no work.
 */
using UnityEngine;

public class TestQuestPDF : MonoBehaviour
{
    void Start()
    {
    }



}
