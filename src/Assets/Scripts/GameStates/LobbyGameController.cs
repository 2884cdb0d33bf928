// The lobby scene's GameController: free roam (CharacterGame) from the start, avatars spawned as they join and
// able to move after each respawn, no match statistics.
namespace com.lordelix.TIAD {
	public class LobbyGameController : GameController {
		public override bool AutospawnPlayers => true;
		public override bool DefaultInputState => true;
		public override bool RecordStats => false;

		protected override GameState StartingState() {
			return GameState.CharacterGame;
		}
	}
}
