using UnityEngine.SceneManagement;
using Xunit;

namespace Program.Tests
{
    public class StartTests
    {
        [Fact]
        public void LoginSceneLoadsItsSingletonsAndGlobalVariablesOutlivesTheNextScene()
        {
            Player.Boot();

            Assert.Equal("LoginScene", SceneManager.GetActiveScene().name);
            Assert.True(GlobalVariables.instance != null);
            Assert.True(LoginRegisterNormalManager.instance != null);
            Assert.True(UserNotification.instance != null);
            GlobalVariables globals = GlobalVariables.instance;

            SceneManager.LoadScene(1);
            Player.Frames(1);

            Assert.Equal("GameManager", SceneManager.GetActiveScene().name);
            Assert.True(LoginRegisterNormalManager.instance == null);
            Assert.Same(globals, GlobalVariables.instance);
            Assert.True(GlobalVariables.instance != null);
        }
    }
}
