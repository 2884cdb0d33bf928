using System.Collections.Generic;
using UnityEngine;

namespace com.lordelix.TIAD
{
	/// <summary>
	/// Actions that change the level (tiles, bombs, removed traps): undone when a replay starts, then run again at their time.
	/// </summary>
	public abstract class PersistentAction : IReversibleAction
	{
		public abstract void OnAction();

		public abstract void OnReverseAction();
	}

	public class SpawnTileReplayAction : PersistentAction
	{
		private GameObject tile;
		private bool instant;
		private float delay;
		private float time;
		private float offset;

		public SpawnTileReplayAction(GameObject tile, bool instant, float delay, float time, float offset)
		{
			this.tile = tile;
			this.instant = instant;
			this.delay = delay;
			this.time = time;
			this.offset = offset;
		}

		public override void OnAction()
		{
			tile.SetActive(true);
			if (!instant)
			{
				LevelGeneration.Instance.TweenTransformIn(tile.transform, delay, time, offset);
			}
		}

		public override void OnReverseAction()
		{
			tile.SetActive(false);
		}
	}

	public class DetonateAction : PersistentAction
	{
		private BaseBombTrap bomb;
		private List<BaseTrap> traps;

		public DetonateAction(BaseBombTrap bomb, List<BaseTrap> traps)
		{
			this.bomb = bomb;
			this.traps = traps;
		}

		public override void OnAction()
		{
			bomb.Explode(traps);
		}

		public override void OnReverseAction()
		{
			// the replay's trap reset re-arms the bomb
		}
	}

	public class TrapRemoveAction : PersistentAction
	{
		private BaseTrap trap;

		public TrapRemoveAction(BaseTrap trap)
		{
			this.trap = trap;
		}

		public override void OnAction()
		{
			// the bomb's explosion removes the trap (RemoveTrap), in the round and in the replay
		}

		public override void OnReverseAction()
		{
			trap.gameObject.SetActive(true);
		}
	}
}
