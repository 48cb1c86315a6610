using Xunit;

namespace BellaVan.Tests
{
	public class PlayTests : World
	{
		[Fact]
		public void PlaysContentToItsEndAndRestoresTheGameOnUnload()
		{
			var player = new VRPlayer();
			bool ready = false, ended = false, unloaded = false;
			player.OnVideoReady += () => ready = true;
			player.OnVideoEnd += () => ended = true;
			player.OnUnloaded += () => unloaded = true;
			player.LoadAndPlay(1, false);
			RunUntil(() => ready, what: "OnVideoReady");
			Assert.False(gameCamera.activeSelf);
			Assert.False(gameCanvas.activeSelf);
			RunUntil(() => ended, what: "OnVideoEnd");
			player.Unload();
			Assert.True(unloaded);
			UnityEngine.Host.RunFrame();
			Assert.Null(Player());
			Assert.True(gameCamera.activeSelf && gameCanvas.activeSelf);
		}
	}
}
