using Xunit;

namespace CalviTor.Tests
{
    public class StartupTests
    {
        [Fact]
        public void FirstStartFetchesTheTagsSettingsAndWaitsForAnInstallPath()
        {
            using (var scene = new LauncherScene("ex-release").Start())
            {
                Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));
                Assert.Contains("GET /info/ex-release 200", scene.ServerLog);
                Assert.Equal("pc", scene.Manager.CurrentInfoServerSettings.currentChannel);
                Assert.Contains("Text \"ex-release\"", scene.Dump());
            }
        }
    }
}
