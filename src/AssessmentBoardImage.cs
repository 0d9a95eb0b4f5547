/*
 * Shows one board image, chosen from the height selector's value, which is polled every frame and
 * acted on only when it changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class AssessmentBoardImage : MonoBehaviour
{
	[SerializeField] private Image[] boardImages;
	[SerializeField] private SelectorScript heightSelector;

	private int selectedImage = -1;
	private int oldSelectorValue = -1;

	void Start()
    {
        oldSelectorValue = heightSelector.selectorValue;
        SetCorrectImage();
    }

    void Update()
    {
        if (oldSelectorValue != heightSelector.selectorValue)
        {
            oldSelectorValue = heightSelector.selectorValue;
            SetCorrectImage();
        }
    }

	private void SetCorrectImage()
	{
        int imageIndex;
		// Bands: under 160 gives image 0, 160 to 180 inclusive gives 1, above 180 gives 2; for
		// example 175 selects index 1.
		if (oldSelectorValue < 160)
		{
			imageIndex = 0;
		}
		else if (oldSelectorValue <= 180)
		{
			imageIndex = 1;
		}
		else
		{
			imageIndex = 2;
		}

		// selectedImage starts at -1, so the first call always sets the images.
		if (selectedImage != imageIndex)
		{
			for (int i = 0; i < boardImages.Length; i++)
            {
				boardImages[i].gameObject.SetActive(i == imageIndex);
            }
		}
		selectedImage = imageIndex;
	}
}
