using UnityEngine;

namespace com.lordelix.TIAD
{
	/// <summary>
	/// The level editor's undoable edits: painting a tile, placing a level trap and deleting one.
	/// </summary>
	public class PlaceTileCommand : IReversibleAction
	{
		private LevelGeneration.Tile tile;
		private LevelGeneration.Tile revertTile;
		private Vector3 position;

		public PlaceTileCommand(LevelGeneration.Tile tile, LevelGeneration.Tile revertTile, Vector3 position)
		{
			this.tile = tile;
			this.revertTile = revertTile;
			this.position = position;
		}

		public void OnAction()
		{
			SetTile(tile);
		}

		public void OnReverseAction()
		{
			SetTile(revertTile);
		}

		private void SetTile(LevelGeneration.Tile type)
		{
			LevelGeneration level = LevelGeneration.Instance;
			// The tiles (main and secondary) on this cell, under the level's root
			foreach (Transform child in GameObject.Find(LevelGeneration.rootName).transform)
			{
				if (Mathf.Round(child.position.x) == Mathf.Round(position.x) && Mathf.Round(child.position.z) == Mathf.Round(position.z))
				{
					level.RemoveTile(child.gameObject);
				}
			}
			level.SetMapDataTile(type, position);
			level.PlaceTile(type, position, true);
			level.SetLevelDirty(true);
			// Keep the edit when the level is regenerated from its original data (ReloadLevel)
			level.UpdateOriginalLevelData();
		}
	}

	/// <summary>
	/// A level trap is kept as its TrapInstantiator, which the level file saves and which spawns the trap.
	/// </summary>
	public class PlaceTrapCommand : IReversibleAction
	{
		private TrapDefines.TrapType type;
		private Vector3 position;
		private Quaternion rotation;
		protected GameObject trapInstantiatorObject;

		public PlaceTrapCommand(TrapDefines.TrapType type, Vector3 position, Quaternion rotation)
		{
			this.type = type;
			this.position = position;
			this.rotation = rotation;
		}

		public virtual void OnAction()
		{
			trapInstantiatorObject = new GameObject("Trap " + type + " instantiator");
			trapInstantiatorObject.tag = Tags.TrapInstantiators;
			trapInstantiatorObject.transform.position = position;
			trapInstantiatorObject.transform.rotation = rotation;
			TrapInstantiator trapInstantiator = trapInstantiatorObject.AddComponent<TrapInstantiator>();
			trapInstantiator.InstantSpawn = true;
			trapInstantiator.type = type;
			trapInstantiator.ForceInstantiate();
			LevelGeneration.Instance.SetLevelDirty(true);
		}

		public virtual void OnReverseAction()
		{
			foreach (GameObject trap in GameObject.FindGameObjectsWithTag(Tags.Trap))
			{
				Vector3 offset = trap.transform.position - position;
				if (Mathf.Abs(offset.x) < 0.5f && Mathf.Abs(offset.z) < 0.5f)
				{
					PhotonNetwork.Destroy(trap);
				}
			}
			Object.Destroy(trapInstantiatorObject);
			LevelGeneration.Instance.SetLevelDirty(true);
		}
	}

	/// <summary>
	/// Deleting a level trap is undoing its placement.
	/// </summary>
	public class DeleteTrapCommand : PlaceTrapCommand
	{
		public DeleteTrapCommand(GameObject trapInstantiatorObject)
			: base(trapInstantiatorObject.GetComponent<TrapInstantiator>().type, trapInstantiatorObject.transform.position, trapInstantiatorObject.transform.rotation)
		{
			this.trapInstantiatorObject = trapInstantiatorObject;
		}

		public override void OnAction()
		{
			base.OnReverseAction();
		}

		public override void OnReverseAction()
		{
			base.OnAction();
		}
	}
}
