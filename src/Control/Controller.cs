/*
 * Keeps one object alive across scene loads, opens the main menu full-screen at startup, and lets
 * Alt+T jump to the test scene from any scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Control
{
    public class Controller : MonoBehaviour
    {

        #region Unity Functions

        private void Awake()
        {
            // Without this, the single-mode scene load in Start would destroy this object along
            // with the startup scene.
            DontDestroyOnLoad(this);
        }
        private void Start()
        {
            SceneManager.LoadScene("MainMenu");
            Screen.fullScreen = true;
        }

        // Update is called once per frame
        private void Update()
        {
            if (Input.GetKeyDown("t"))
            {
                if (Input.GetKey(KeyCode.RightAlt) || Input.GetKey(KeyCode.LeftAlt))
                {
                    SceneManager.LoadScene("SceneTest");
                }
            }
        }
        #endregion //Unity functions
    }
}
