/*
 * While useForce is set, counts elapsed time each frame. Between 0.5 and 3 seconds it recolors the
 * force indicators, and after 3 seconds it shows two over-force objects. Separately, it pops up a
 * score label with LeanTween scaling and shrinks it again a second later.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ForceCursor : MonoBehaviour
{
    [SerializeField] private List<Image> forceIndicators;
    [SerializeField] private List<GameObject> overForceIndicators;
    [SerializeField] private TMP_Text scoreIndicator;
    [System.NonSerialized] public bool useForce = false;

    private float timer;
    private List<byte> indicatorColor;

    public ForceCursor()
    {

        indicatorColor = new List<byte>() { 255, 255, 255, 255 };
    }

    void Update()
    {
        if (useForce)
        {
            UpdateForceIndicator();
        }
    }

    private void UpdateForceIndicator()
    {
        timer += Time.deltaTime;

        if (timer > 0.5f && timer < 3f)
        {
            // Byte addition wraps, so each frame green and blue go 255, 254, 252, 248 and reach 0
            // after eight frames, turning the opaque white start color red.
            indicatorColor[1] += indicatorColor[1];
            indicatorColor[2] += indicatorColor[2];
            foreach (Image image in forceIndicators)
            {
                image.color = new Color32(indicatorColor[0], indicatorColor[1], indicatorColor[2], indicatorColor[3]);
            }
        }
        else if (timer > 3f)
        {
            overForceIndicators[0].SetActive(true);
            overForceIndicators[1].SetActive(true);
        }
    }

    public void UpdateScoreIndicator(int score)
    {
        scoreIndicator.text = "+ " + score.ToString();
        scoreIndicator.transform.LeanScale(new Vector3(1f, 1f, 1f), 0.4f).setEaseOutQuart();
        // The coroutine scales the label back to zero one second after this call.
        StartCoroutine(ClearScore());
    }

    IEnumerator ClearScore()
    {
        yield return new WaitForSeconds(1f);
        scoreIndicator.transform.LeanScale(new Vector3(0f, 0f, 0f), 0.4f).setEaseOutQuart();
    }
}
