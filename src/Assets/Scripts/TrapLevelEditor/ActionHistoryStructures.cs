using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
	/// <summary>
	/// A list of all possible actions that are listed so that they can be undone or redone
	/// in the level editor.
	/// </summary>
	internal class CharacterFreezeAction : IReversibleAction
	{
		private float duration;

		private Vector3 position;

		private CharacterMovement movement;
		
		public CharacterFreezeAction(CharacterMovement movement, Vector3 position, float duration)
		{
			this.movement = movement;
			this.duration = duration;
			this.position = position;
		}
		
		public void OnAction()
		{
			if (movement != null && movement.gameObject != null)
			{
				movement.FreezeCharacter(duration, position);
			}
		}

		public void OnReverseAction()
		{
            // not undoable, we don't do anything with time "forward" actions, we only undo the traps themselves.
		}
	}

	internal class CharacterFXBleedAction : IReversibleAction
	{
		private PlayerFX player;
		
		public CharacterFXBleedAction(PlayerFX player)
		{
			this.player = player;
		}

		public void OnAction()
		{
			if (player != null && player.gameObject != null)
			{
				player.BleedFX();
			}
		}
		
		public void OnReverseAction()
		{
            // not undoable
		}
	}
	
		
	internal class CharacterKillAction : IReversibleAction
	{
		private GameObject player;
		
		public CharacterKillAction(GameObject player)
		{
			this.player = player;
		}

		public void OnAction()
		{
			if (player != null)
			{
				ExecuteEvents.Execute<ICharacterStateHandler>(
					player, null,
					(x, y) => x.OnKill());
			}
		}

		public void OnReverseAction()
		{
            // not undoable
		}
	}

	internal class CharacterMovementAction : IReversibleAction
	{
		private Vector3 direction;
	
		private Vector3 finalPosition;
	
		private Vector3 midPosition;
		
		private float time;

		private CharacterMovement movement;
	    
		public CharacterMovementAction(CharacterMovement movement, Vector3 midPosition, Vector3 finalPosition, Vector3 direction, float time)
		{
			this.movement = movement;
			this.direction = direction;
			this.finalPosition = finalPosition;
			this.midPosition = midPosition;
			this.time = time;
		}

		public void OnAction()
		{
			if (movement != null && movement.gameObject != null)
			{
				movement.TweenMovementToPosition(finalPosition, midPosition, direction, time);
			}
		}

		public void OnReverseAction()
		{
            // not undoable
		}
	}

	internal class CharacterPhysicsAction : IReversibleAction
	{
		private PlayerHitPhysics player;

		private Vector3 force;
	
		private Vector3 position;

		public CharacterPhysicsAction(PlayerHitPhysics player, Vector3 force, Vector3 position)
		{
			this.player = player;
			this.force = force;
			this.position = position;
		}

		public void OnAction()
		{
			if (player != null && player.gameObject != null)
			{
				player.InternalApplyForce(force, position);
			}
		}

		public void OnReverseAction()
		{
			// not undoable
		}
	}

	internal class CharacterRespawnAction : IReversibleAction
	{
		private Vector3 position;
		
		private Quaternion rotation;
		
		private GameObject player;
		
		public CharacterRespawnAction(GameObject player, Vector3 position, Quaternion rotation)
		{
			this.player = player;
			this.position = position;
			this.rotation = rotation;
		}
		
		public void OnAction()
		{
			if (player != null)
			{
				ExecuteEvents.Execute<ICharacterRespawnHandler>(
					player, null,
					(x, y) => x.Respawn(position, rotation));
			}
		}

		public void OnReverseAction()
		{
            // not undoable
		}
	}

	internal class CharacterShieldAction : IReversibleAction
	{
		private CharacterMovement player;

		private bool shielding;
	
		public CharacterShieldAction(CharacterMovement player, bool shielding)
		{
			this.player = player;
			this.shielding = shielding;
		}

		public void OnAction()
		{
			if (player != null)
			{
				player.IsShielded = shielding;
			}
		}

		public void OnReverseAction()
		{
            // not undoable
		}
	}

	internal class CharacterShieldHitAction : IReversibleAction
	{
		private CharacterMovement player;
	
		public CharacterShieldHitAction(CharacterMovement player)
		{
			this.player = player;
		}

		public void OnAction()
		{
			if (player != null)
			{
				player.OnShieldHit();
			}
		}

		public void OnReverseAction()
		{
            // not undoable
		}
	}
}
