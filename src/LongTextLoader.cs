/*
 * Shows a localized text asset in a TextMeshPro label, loading it when enabled and again on each
 * locale change while enabled.
 */
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine;
using TMPro;

public class LongTextLoader : MonoBehaviour
{
	[Header("UI Reference")]
	public TextMeshProUGUI textDisplay;

	[Header("Localization Reference")]
	public LocalizedAsset<TextAsset> sceneDescriptionAsset;

	private void OnEnable()
	{
		LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
		LoadLocalizedText();
	}

	private void OnDisable()
	{
		LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
	}

	private void OnLocaleChanged(Locale locale)
	{
		LoadLocalizedText();
	}

	private void LoadLocalizedText()
	{
		// The load is asynchronous, and a failed load leaves the previously shown text in place.
		sceneDescriptionAsset.LoadAssetAsync().Completed += (operation) =>
		{
			if (operation.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
			{
				textDisplay.text = operation.Result.text;
			}
		};
	}
}
