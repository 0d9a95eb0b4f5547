using System.Collections.Generic;
using Main;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Control
{
    /// <summary>
    /// Shows one menu screen at a time under the menu canvas. Each navigation puts up a fresh
    /// instance of the screen's prefab, because the screens load their data in Start, and keeps
    /// the screens it came from for going back.
    /// </summary>
    public class MenuController : MonoBehaviour
    {
        /// <summary>One prefab per screen, indexed by the MenusList value.</summary>
        [SerializeField] private GameObject[] menuPrefabs;
        [SerializeField] private Transform menuParent;
        [SerializeField] private Camera menuCamera;
        [SerializeField] private AudioSource[] menuSounds;

        public DeviceMode previousSelectedDeviceMode = DeviceMode.None;

        private readonly Stack<MenusList> _history = new Stack<MenusList>();
        private MenusList _currentMenu = MenusList.Start;
        private GameObject _currentInstance;

        private void Awake()
        {
            LocationPointer.menuController = this;
            // MivanixModePicker remembers the last mode chosen; None when there is none.
            previousSelectedDeviceMode = (DeviceMode)PlayerPrefs.GetInt("LastUsedDeviceMode", (int)DeviceMode.None);
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        /// <summary>
        /// Loading the menu scene starts again from the start screen; loading another scene alone
        /// (as SceneTest) leaves no menu screen shown.
        /// </summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (mode != LoadSceneMode.Single) return;
            _history.Clear();
            bool menuScene = scene.name == SceneNames.MainMenu;
            EnableCamera(menuScene);
            if (menuScene)
            {
                ShowMenu(MenusList.Start);
            }
            else if (_currentInstance != null)
            {
                Destroy(_currentInstance);
                _currentInstance = null;
            }
        }

        public void ButtonNextMenu(MenusList menu)
        {
            // Going on to a screen that is on the way back goes back to it. Showing the current
            // menu again (as after a game) only renews it.
            if (_history.Contains(menu))
            {
                while (_history.Pop() != menu) { }
            }
            else if (_currentInstance != null && menu != _currentMenu)
            {
                _history.Push(_currentMenu);
            }
            ShowMenu(menu);
        }

        /// <summary>
        /// Goes back to the screen before this one. With logOut the session ends and the start
        /// screen is shown.
        /// </summary>
        public void ButtonPrevousMenu(bool logOut)
        {
            if (logOut)
            {
                DBManager.LogOut();
                foreach (ClinicianOverview overview in menuParent.GetComponentsInChildren<ClinicianOverview>())
                {
                    Destroy(overview.gameObject);
                }
                _history.Clear();
                ShowMenu(MenusList.Start);
                return;
            }
            ShowMenu(_history.Count > 0 ? _history.Pop() : MenusList.Start);
        }

        public void EnableCamera(bool enable)
        {
            if (menuCamera != null)
            {
                menuCamera.enabled = enable;
            }
        }

        public void EnableSounds()
        {
            SetSoundsEnabled(true);
        }

        public void DisableSounds()
        {
            SetSoundsEnabled(false);
        }

        private void SetSoundsEnabled(bool enable)
        {
            if (menuSounds == null) return;
            foreach (AudioSource sound in menuSounds)
            {
                if (sound != null) sound.enabled = enable;
            }
        }

        private void ShowMenu(MenusList menu)
        {
            if (_currentInstance != null)
            {
                Destroy(_currentInstance);
            }
            _currentMenu = menu;
            GameObject prefab = (int)menu < menuPrefabs.Length ? menuPrefabs[(int)menu] : null;
            if (prefab == null)
            {
                Debug.LogError("No menu prefab for " + menu);
                _currentInstance = null;
                return;
            }
            _currentInstance = Instantiate(prefab, menuParent);
        }
    }
}
