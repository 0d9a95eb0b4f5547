/*
 * Collects the retry callbacks of every server call that failed while this popup is up. Initialize
 * stores the first one with the discard and skip actions and wires the four buttons;
 * AddRetryAction appends later ones. Any button click destroys the popup and then runs its action,
 * and retry runs the whole list in the order it was added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Control
{
    /// <summary>
    /// Shown when a server call cannot connect. Retry runs every call that failed while the popup
    /// was open; discard, skip and logout run their action. Each button closes the popup.
    /// </summary>
    public class NoConnectionPopup : MonoBehaviour
    {
        [SerializeField] private Button retryButton;
        [SerializeField] private Button discardButton;
        [SerializeField] private Button skipButton;
        [SerializeField] private Button logoutButton;

        private readonly List<Action> _retryActions = new List<Action>();
        private Action _onDiscard;
        private Action _onSkip;

        public void Initialize(Action onRetry, Action onDiscard = null, Action onSkip = null)
        {
            _retryActions.Add(onRetry);
            _onDiscard = onDiscard;
            _onSkip = onSkip;
            if (retryButton != null) retryButton.onClick.AddListener(ButtonRetry);
            // The lambdas read the fields when the button is clicked, not when it is wired.
            if (discardButton != null) discardButton.onClick.AddListener(() => Close(_onDiscard));
            if (skipButton != null) skipButton.onClick.AddListener(() => Close(_onSkip));
            if (logoutButton != null) logoutButton.onClick.AddListener(() => Close(() => LocationPointer.menuController.ButtonPrevousMenu(true)));
        }

        public void AddRetryAction(Action onRetry)
        {
            _retryActions.Add(onRetry);
        }

        private void ButtonRetry()
        {
            Destroy(gameObject);
            // Destroy takes effect after the frame, so the loop still runs. Looping over a copy
            // means an action that adds to the list does not break the loop.
            foreach (Action retry in _retryActions.ToArray())
            {
                retry?.Invoke();
            }
        }

        private void Close(Action action)
        {
            Destroy(gameObject);
            action?.Invoke();
        }
    }
}
