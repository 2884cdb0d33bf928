using System.Collections.Generic;
using UnityEngine;

namespace com.lordelix.TIAD
{
	/// <summary>
	/// The round's replay: recorded actions are kept with their game-clock time and run again at that time when replaying.
	/// </summary>
	public class ReplaySystem : MonoBehaviour
	{
		public enum State
		{
			Off,
			Recording,
			Replaying
		}

		private static ReplaySystem instance;

		public static ReplaySystem Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new GameObject("ReplaySystem").AddComponent<ReplaySystem>();
				}
				return instance;
			}
		}

		private readonly List<KeyValuePair<float, IReversibleAction>> actions = new List<KeyValuePair<float, IReversibleAction>>();
		private readonly List<PersistentAction> persistentActions = new List<PersistentAction>();
		private State state = State.Off;
		private float time;
		private int next;

		public State CurrentState
		{
			get { return state; }
			set
			{
				if (value == state)
				{
					return;
				}
				if (state == State.Replaying)
				{
					// level changes the replay has not reached yet, so the level is left as the round left it
					for (; next < actions.Count; next++)
					{
						if (actions[next].Value is PersistentAction)
						{
							actions[next].Value.OnAction();
						}
					}
				}
				state = value;
				time = 0;
				next = 0;
				if (value == State.Recording)
				{
					actions.Clear();
					persistentActions.Clear();
				}
				else if (value == State.Replaying)
				{
					for (int i = persistentActions.Count - 1; i >= 0; i--)
					{
						persistentActions[i].OnReverseAction();
					}
				}
			}
		}

		/// <summary>
		/// The clock runs with the game's time scale: still while building, so the round starts at the first move.
		/// </summary>
		void Update()
		{
			time += Time.deltaTime * TimeSystem.Instance.TimeScalar;
			while (state == State.Replaying && next < actions.Count && actions[next].Key <= time)
			{
				actions[next++].Value.OnAction();
			}
		}

		public void RecordAction(IReversibleAction action)
		{
			actions.Add(new KeyValuePair<float, IReversibleAction>(time, action));
		}

		public void RecordPersistentAction(PersistentAction action)
		{
			persistentActions.Add(action);
		}
	}
}
