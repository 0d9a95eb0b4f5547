using Backend;
using BoardService;
using Control;
using Main;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Xunit;

namespace Tests
{
    /// <summary>The app started as example/ starts it, with the backend and board stand-ins.</summary>
    public abstract class AppTest : EngineTest
    {
        protected readonly BackendServer backend = new BackendServer();
        protected readonly Board board = new Board();

        protected AppTest(bool backendUp = true)
        {
            DBManager.LogOut();
            DBManager.IsOfflineModeActive = false;
            DBManager.HasInternetConnection = true;
            if (backendUp) backend.Start();
            board.Start();
            Example.Program.BackendUrl = backend.BaseUrl;
            Example.Program.Boot();
            Assert.True(Engine.RunUntil(() => LocationPointer.menuController != null && Screen("StartMenu") != null, 5f));
        }

        public override void Dispose()
        {
            base.Dispose();
            board.Dispose();
            backend.Dispose();
        }

        /// <summary>The shown instance of a menu or popup prefab, or null.</summary>
        protected static GameObject Screen(string prefabName) => GameObject.Find(prefabName + "(Clone)");

        /// <summary>A screen prefab for that menu (a placeholder object when no component is given).</summary>
        protected static GameObject Menu(MenusList menu, GameObject prefab = null)
        {
            prefab = prefab ?? Engine.Prefab(new GameObject(menu.ToString()));
            Example.Program.Menus[(int)menu] = prefab;
            return prefab;
        }

        protected static T Child<T>(GameObject parent, string name) where T : Component => Example.Program.Child<T>(parent, name);

        protected static LocalizedString Text(string key) => new LocalizedString("MivanixLanguagesTable", key);

        protected static string Table(string key) => LocalizationSettings.StringDatabase.GetLocalizedString("MivanixLanguagesTable", key);

        /// <summary>A screen as a menu shows it: its instance under the menu canvas.</summary>
        protected static T Show<T>(string name) where T : Component
        {
            GameObject screen = new GameObject(name, typeof(RectTransform));
            screen.transform.SetParent(LocationPointer.menuController.transform.Find("Canvas"), false);
            return screen.AddComponent<T>();
        }

        protected static TMP_InputField Field(GameObject parent, string name, string text = "")
        {
            TMP_InputField field = Child<TMP_InputField>(parent, name);
            field.text = text;
            return field;
        }
    }
}
