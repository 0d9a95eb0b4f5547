using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Localization;


/// <summary>
/// One-use popup. Initialize must be called with both buttons assigned, and either button ends by
/// destroying it.
/// </summary>
public class DeleteConfirmationPopup : MonoBehaviour
{
    [SerializeField] private Button cancelButton;
    [SerializeField] private Button confirmButton;

    private Action _onConfirmAction;

    /// <summary>
    /// Initializes the popup with an action to perform upon confirmation.
    /// </summary>
    /// <param name="onConfirm">The action to execute when the confirm button is clicked.</param>
    public void Initialize(Action onConfirm)
    {
        // A null action is allowed: confirming then only closes the popup.
        _onConfirmAction = onConfirm;

        // Clear existing listeners to prevent multiple subscriptions if Initialize is called more than once
        cancelButton.onClick.RemoveAllListeners();
        confirmButton.onClick.RemoveAllListeners();

        cancelButton.onClick.AddListener(ClosePopup);
        confirmButton.onClick.AddListener(OnConfirmButtonClicked);
    }

    /// <summary>
    /// Called when the confirm button is clicked.
    /// Executes the assigned confirmation action and closes the popup.
    /// </summary>
    private void OnConfirmButtonClicked()
    {
        // The action runs before the popup is destroyed, and the destruction itself happens at the
        // end of the frame.
        _onConfirmAction?.Invoke(); // Execute the action passed during initialization
        ClosePopup();
    }

    /// <summary>
    /// Closes and destroys the popup GameObject.
    /// </summary>
    public void ClosePopup()
    {
        Destroy(gameObject);
    }
}
