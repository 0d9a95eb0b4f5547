/*
 * Boots the example program, waits up to 5 s for the main menu scene, then checks that the
 * movement, communication and resource-loader services are reachable through LocationPointer.
 */
using Control;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class StartTests : EngineTest
    {
        [Fact]
        public void BootSceneRegistersEveryServiceAndLoadsTheMainMenu()
        {
            Example.Program.Boot();

            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == SceneNames.MainMenu, 5f));
            Assert.True(LocationPointer.movement != null);
            Assert.True(LocationPointer.qTCommunication != null);
            Assert.True(LocationPointer.resourceLoader != null);
            // Movement and communication share one object, which is kept across scene loads in
            // DontDestroyOnLoad.
            Assert.Same(LocationPointer.movement.gameObject, LocationPointer.qTCommunication.gameObject);
            Assert.Equal("DontDestroyOnLoad", LocationPointer.movement.gameObject.scene.name);
            Assert.NotNull(GameObject.Find("MainMenu"));
        }
    }
}
