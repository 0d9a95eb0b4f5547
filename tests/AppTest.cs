using Backend;
using BoardService;
using Control;
using Main;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Assessments;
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
    

        /// <summary>The stabilometry graph's axes on its own object, with its path and ellipse series.</summary>
        protected static void WireStabilometryGraph(StabilometryGraph graph)
        {
            WMG_Axis_Graph axes = Graph(graph.gameObject, 10f);
            Set(graph, "_series", new[] { Series(axes, "Path"), Series(axes, "Ellipse") });
        }

        /// <summary>The limits of stability graph's line graph (a series per direction) and points graph (pass and fail).</summary>
        protected static void WireLimitsGraph(LimitsOfStabilityGraph graph)
        {
            WMG_Axis_Graph lines = Graph(Child<RectTransform>(graph.gameObject, "Lines").gameObject, 10f);
            for (int i = 1; i <= 8; i++) Series(lines, "Direction" + i);
            WMG_Axis_Graph points = Graph(Child<RectTransform>(graph.gameObject, "Points").gameObject, 10f);
            Set(graph, "_lineGraph", lines);
            Set(graph, "_pointsGraph", points);
            Set(graph, "_limitsPointsPassSeries", Series(points, "Pass"));
            Set(graph, "_limitsPointsFailSeries", Series(points, "Fail"));
        }

        protected static WMG_Axis_Graph Graph(GameObject go, float range)
        {
            WMG_Axis_Graph graph = go.AddComponent<WMG_Axis_Graph>();
            graph.xAxis.AxisMinValue = -range;
            graph.xAxis.AxisMaxValue = range;
            graph.yAxis.AxisMinValue = -range;
            graph.yAxis.AxisMaxValue = range;
            return graph;
        }

        protected static WMG_Series Series(WMG_Axis_Graph graph, string name)
        {
            WMG_Series series = Child<WMG_Series>(graph.gameObject, name);
            graph.lineSeries.Add(series.gameObject);
            return series;
        }
    }
}
