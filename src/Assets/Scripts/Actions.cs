/*
 * Runs an action, first handing it to the replay system when that system is recording; a
 * persistent action is also added to its persistent record.
 */
namespace com.lordelix.TIAD
{
	public class Actions
	{
		public static void SendAction(IReversibleAction action)
		{
			if (ReplaySystem.Instance.CurrentState == ReplaySystem.State.Recording)
			{
				ReplaySystem.Instance.RecordAction(action);

			}

			action.OnAction();
		}

		public static void SendPersistentAction(PersistentAction action)
		{
			if (ReplaySystem.Instance.CurrentState == ReplaySystem.State.Recording)
			{
				ReplaySystem.Instance.RecordAction(action);

				ReplaySystem.Instance.RecordPersistentAction(action);
			}

			action.OnAction();
		}
	}
}
