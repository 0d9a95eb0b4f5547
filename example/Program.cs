// The start: does the host's part that Unity's scene files do. It registers the scenes, loads the
// boot scene (ControlScene) with the services on one DontDestroyOnLoad object, starts the board
// and backend stand-ins and runs the frame loop, printing the log. The backend's address is the
// database connection's base URL.
using System;
using System.Globalization;
using Control;
using Main;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    public static class Program
    {
        /// <summary>The database connection's base URL (a scene setting in Unity).</summary>
        public static string BackendUrl = "http://127.0.0.1:5080/api/";

        /// <summary>The menu controller's screen prefabs, indexed by MenusList.</summary>
        public static GameObject[] Menus;

        /// <summary>Registers the scenes the app loads by name, the boot scene first.</summary>
        public static void RegisterScenes()
        {
            Engine.RegisterScene(SceneNames.Control, BuildControlScene);
            Engine.RegisterScene(SceneNames.MainMenu, () => new GameObject("MainMenu"));
            Engine.RegisterScene("SceneTest", BuildTestScene);
        }

        /// <summary>The boot scene: the services kept across scene loads on Controller's object.</summary>
        public static void BuildControlScene()
        {
            GameObject control = new GameObject("Control");
            control.AddComponent<Controller>();
            control.AddComponent<QTCommunication>();
            control.AddComponent<Movement>();
            control.AddComponent<LoggingHandler>();
            control.AddComponent<ResourceLoader>();
            control.AddComponent<ScenarioLoader>();
            Set(control.AddComponent<ScenarioInformation>(), "_scenarioIcons", BlankTextures(25));
            control.AddComponent<CurrentPatient>();
            Set(control.AddComponent<DatabaseConnection>(), "baseUrl", BackendUrl);
            control.AddComponent<LicenseController>();
            Set(control.AddComponent<ConnectionMonitor>(), "_disconnectionPopupPrefab", DisconnectPopup());

            Transform canvas = Child<Canvas>(control, "Canvas").transform;
            ConnectionTimeoutHandler handler = control.AddComponent<ConnectionTimeoutHandler>();
            Set(handler, "loadingPopupPrefab", LoadingPopup());
            Set(handler, "logoutRetryPopupPrefab", ConnectionPopup("LogoutRetryPopup", "Retry", "Logout"));
            Set(handler, "discardRetryPopupPrefab", ConnectionPopup("DiscardRetryPopup", "Retry", "Discard"));
            Set(handler, "discardSkipRetryPopupPrefab", ConnectionPopup("DiscardSkipRetryPopup", "Retry", "Discard", "Skip"));

            MenuController menu = control.AddComponent<MenuController>();
            Menus = new GameObject[Enum.GetValues(typeof(MenusList)).Length];
            Menus[(int)MenusList.Start] = StartMenu();
            Set(menu, "menuPrefabs", Menus);
            Set(menu, "menuParent", canvas);
            Set(menu, "menuCamera", Child<Camera>(control, "MenuCamera"));
        }

        /// <summary>The board test screen (Alt+T): forces, total, centred position and angles; Offset, Centre, Back.</summary>
        public static void BuildTestScene()
        {
            GameObject screen = new GameObject("SceneTest", typeof(RectTransform));
            UpdateScreen update = screen.AddComponent<UpdateScreen>();
            update.Sphere = new GameObject("Sphere");
            update.Sum1 = new GameObject("Sum1");
            update.Sum2 = new GameObject("Sum2");
            update.IMUobject = new GameObject("IMU");
            update.OffsetButton = Child<Button>(screen, "Offset");
            update.CenterButton = Child<Button>(screen, "Center");
            update.BackButton = Child<Button>(screen, "Back");
            update.force_Text = new Text[4];
            for (int i = 0; i < 4; i++) update.force_Text[i] = Child<Text>(screen, "Force" + i);
            update.FS_Text = Child<Text>(screen, "Total");
            update.x_Text = Child<Text>(screen, "X");
            update.y_Text = Child<Text>(screen, "Y");
            update.Angle_x = Child<Text>(screen, "AngleX");
            update.Angle_y = Child<Text>(screen, "AngleY");
        }

        /// <summary>The popup ConnectionMonitor puts up while the plate is gone: the sensor's icon and name.</summary>
        public static GameObject DisconnectPopup()
        {
            GameObject popup = Engine.Prefab(new GameObject("SensorDisconnectPopup", typeof(RectTransform)));
            SensorDisconnectPopup component = popup.AddComponent<SensorDisconnectPopup>();
            Set(component, "sensorIconDisplay", Child<Image>(popup, "Icon"));
            Set(component, "sensorNameText", Child<TextMeshProUGUI>(popup, "Name"));
            return popup;
        }

        /// <summary>The loading indicator: a LoadingTextController with its text.</summary>
        public static GameObject LoadingPopup()
        {
            GameObject popup = Engine.Prefab(new GameObject("LoadingPopup", typeof(RectTransform)));
            LoadingTextController controller = popup.AddComponent<LoadingTextController>();
            Set(controller, "loadingText", Child<TextMeshProUGUI>(popup, "Text"));
            return popup;
        }

        /// <summary>A connection popup with the named buttons (Retry, Discard, Skip, Logout).</summary>
        public static GameObject ConnectionPopup(string name, params string[] buttons)
        {
            GameObject popup = Engine.Prefab(new GameObject(name, typeof(RectTransform)));
            NoConnectionPopup component = popup.AddComponent<NoConnectionPopup>();
            foreach (string button in buttons)
            {
                Set(component, button.ToLowerInvariant() + "Button", Child<Button>(popup, button));
            }
            return popup;
        }

        /// <summary>The start screen: licence status, log in, register, offline, and the footer.</summary>
        public static GameObject StartMenu()
        {
            GameObject screen = Engine.Prefab(new GameObject("StartMenu", typeof(RectTransform)));
            StartingMenuUIManager manager = screen.AddComponent<StartingMenuUIManager>();
            manager.loginButton = Child<Button>(screen, "Login Button");
            manager.registerButton = Child<Button>(screen, "Register Button");
            manager.offlineModeButton = Child<Button>(screen, "Offline Button");
            manager.statusText = Child<Text>(screen, "Status");
            UpdateFooterText footer = Child<UpdateFooterText>(screen, "Footer");
            footer.footerTextComponent = footer.gameObject.AddComponent<TextMeshProUGUI>();
            return screen;
        }

        public static T Child<T>(GameObject parent, string name) where T : Component
        {
            GameObject child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            return child.AddComponent<T>();
        }

        /// <summary>Sets a field as a scene would (serialized private fields too).</summary>
        public static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                System.Reflection.FieldInfo info = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return;
                }
            }
            throw new ArgumentException(target.GetType().Name + " has no field " + field);
        }

        private static Texture[] BlankTextures(int count)
        {
            Texture[] textures = new Texture[count];
            for (int i = 0; i < count; i++) textures[i] = new Texture { name = "ScenarioIcon" + i };
            return textures;
        }

        /// <summary>Loads the boot scene; the first frame builds it.</summary>
        public static void Boot()
        {
            RegisterScenes();
            SceneManager.LoadScene(SceneNames.Control);
        }

        /// <summary>
        /// Arguments: [seconds to run, 0 = until Ctrl+C] [backend base URL, "-" = a backend stand-in in
        /// this process] [board samples CSV].
        /// </summary>
        public static void Main(string[] args)
        {
            float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 0f;
            bool stop = false;
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop = true; };
            using (Backend.BackendServer backend = new Backend.BackendServer())
            using (BoardService.Board board = args.Length > 2 ? BoardService.Board.FromCsv(args[2]) : new BoardService.Board())
            {
                if (args.Length > 1 && args[1] != "-")
                {
                    BackendUrl = args[1];
                }
                else
                {
                    backend.Start();
                    BackendUrl = backend.BaseUrl;
                }
                board.Start();
                Boot();
                float end = Time.realtimeSinceStartup + seconds;
                while (!stop && (seconds <= 0f || Time.realtimeSinceStartup < end))
                {
                    Engine.Step();
                }
                Engine.Quit();
            }
        }
    }
}
