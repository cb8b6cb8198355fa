using UnityEngine;
using Xunit;

public class SessionTests : GameTest {
	[Fact]
	public void SuiteAPlayedThroughUnlocksTheNextSuites() {
		LaunchToMap();
		StartSuite("SUITE A");
		Assert.True(Play.PlayRun(120));
		Assert.True(Play.RunUntil(() => !Game.lockButtons || Title.currentScreen == 8, 10));
		Assert.Equal(GameMaster.MAP_BUTTON_STATE_UNLOCKED_GREEN, Game.mapButtonState[0]);
		Assert.Equal(GameMaster.MAP_BUTTON_STATE_UNLOCKED_RED, Game.mapButtonState[1]);
		Assert.True(Game.recordsSaved[1, 4] > 0);
	}
}
