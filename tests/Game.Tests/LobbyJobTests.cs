using System.Linq;
using UnityEngine;
using Xunit;

[Collection("world")]
public class LobbyJobTests
{
	[Fact]
	public void GuestAccountIsCreatedAndLogsInToTheLobby()
	{
		using (World w = World.Lobby())
		{
			GameServer.Account account = w.Server.Accounts.Single();
			Assert.Equal(account.AuthId, LocalPrefs.GetString("authid", string.Empty));
			Assert.Equal(1, w.Received("create_account"));
			Assert.Equal(1, w.Received("login_account"));
			Assert.True(SPManager.Instance.IsActive("Main"));
		}
	}
}
