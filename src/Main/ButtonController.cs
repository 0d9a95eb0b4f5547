/*
 * Sends menu-navigation clicks to the shared menu controller, replacing the therapy-program menu
 * with the scenarios menu in offline mode and ignoring repeat clicks for one second.
 */
using System.Collections;
using UnityEngine;

namespace Main
{
    public class ButtonController : MonoBehaviour
    {
        public MenusList nextMenu;
        public void NextMenu()
        {
            if (nextMenu == MenusList.TherapyPrograms && DBManager.IsOfflineModeActive)
            {
                nextMenu = MenusList.TherapyScenarios;
            }
            if (_buttonStatus)
            {
                Control.LocationPointer.menuController.ButtonNextMenu(nextMenu);
                StartCoroutine(DisableButton());
            }
        }

        /// <summary>
        /// DisableButton sets this false for one second after each accepted NextMenu call, so
        /// clicks in that window do nothing.
        /// </summary>
        private bool _buttonStatus = true;
        IEnumerator DisableButton()
        {
            _buttonStatus = false;
            yield return new WaitForSeconds(1);
            _buttonStatus = true;
        }

        public void ChangePatient()
        {
            Control.LocationPointer.menuController.ButtonPrevousMenu(false);
        }

    }
}
