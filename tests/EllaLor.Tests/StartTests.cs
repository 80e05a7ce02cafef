using UnityEngine;
using Xunit;

namespace EllaLor.Tests
{
	/// <summary>Splash, sign-in, agreement, name, hire and the way into the lobby.</summary>
	public class StartTests
	{
		[Fact]
		public void NewPlayerSignsInHiresAndEntersTheLobby()
		{
			using Game game = new Game();
			game.NewPlayer("Ella");
			Assert.Equal("active", game.Show("HirePanel.gameObject"));
			game.Run("call HirePanel.ProcessHireUnit");
			Assert.Single(RepositoryManager.Instance.playerUnitList);
			Assert.True(game.MainUI.button_start.interactable);
			game.Run("press MainUIManager.button_start", "wait 3");
			Assert.Equal("lobby", Engine.ActiveScene);
			Assert.Equal(System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("Ella")), PlayerManager.Instance.playerData.Name);
			Assert.Equal("", game.Errors);
		}
	}
}
