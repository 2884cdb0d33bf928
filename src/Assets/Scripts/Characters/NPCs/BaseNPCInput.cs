/*
 * Drives an NPC through a timed decision loop. Enabling the component, finishing a move or ending
 * a freeze each restart one coroutine. That coroutine waits delayTime seconds and asks the
 * subclass's ProcessInput for a direction. It then either sends a move request to this GameObject
 * or waits and asks again. Subclasses decide with the helpers here, which read the facing
 * direction and classify a neighbouring tile by raycasting against the Wall, WallTrap and Floor
 * layers.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace com.lordelix.TIAD
{
    public abstract class BaseNPCInput : MonoBehaviour, ICharacterMoveListenerHandler, ICharacterFreezeHandler
    {
        /// <summary>
        /// Seconds waited before each ProcessInput call, both after a finished move and between
        /// retries when ProcessInput returns null.
        /// </summary>
        [SerializeField]
        float delayTime;

        /// <summary>
        /// Returns the next move, or null to wait another delayTime and ask again.
        /// </summary>
        protected abstract CharacterMoveDirection? ProcessInput();

        public void IdleTick()
        {
        }

        public void JumpingStarted()
        {
        }

        public void MovementFinished()
        {
            // A completed move is what schedules the next decision.
            StartProcessingRoutine();
        }

        public void MovementRequestFailed()
        {
        }

        public void MovementStarted()
        {
        }

        protected virtual void OnEnable()
        {
            StartProcessingRoutine();
        }

        protected void StartProcessingRoutine()
        {
            // Stopping this component's coroutines first leaves at most one InputDelay pending, so
            // overlapping triggers restart the wait instead of producing two decisions.
            StopAllCoroutines();
            StartCoroutine(InputDelay(delayTime));
        }

        IEnumerator InputDelay(float time)
        {
            yield return new WaitForSeconds(time);

            CharacterMoveDirection? input = ProcessInput();

            if (input.HasValue)
            {
                // The request goes to the ICharacterMoveHandler components on this GameObject; no
                // restart happens here, so the next cycle waits for MovementFinished.
                ExecuteEvents.Execute<ICharacterMoveHandler>(
                    gameObject,
                    null,
                    (x, y) => x.RequestMove(input.Value)
                );
            }
            else
            {
                // Try again next frame
                StartProcessingRoutine();
            }
        }

        protected CharacterMoveDirection GetDirectionFromRotation()
        {
            // Snaps the yaw to the nearest multiple of 90 and wraps 360 to 0, e.g. 268 becomes 270
            // (Left), 359 becomes 0 (Forward) and 181 becomes 180 (Backward).
            float rotationY = Mathf.Round(transform.rotation.eulerAngles.y / 90f) * 90f % 360f;

            if (rotationY >= 269 && rotationY <= 271)
            {
                return CharacterMoveDirection.Left;
            }
            else if (rotationY >= 179)
            {
                return CharacterMoveDirection.Backward;
            }
            else if (rotationY >= 89)
            {
                return CharacterMoveDirection.Right;
            }

            return CharacterMoveDirection.Forward;
        }

        protected CharacterMoveDirection FlipDirection(CharacterMoveDirection direction)
        {
            switch (direction)
            {
                case CharacterMoveDirection.Forward:
                    return CharacterMoveDirection.Backward;
                case CharacterMoveDirection.Backward:
                    return CharacterMoveDirection.Forward;
                case CharacterMoveDirection.Left:
                    return CharacterMoveDirection.Right;
                case CharacterMoveDirection.Right:
                    return CharacterMoveDirection.Left;
                default:
                    return CharacterMoveDirection.Forward;
            }
        }
        
        public enum TileStatus
        {
            Floor,
            Death,
            Wall,
            WallTrap,
        }

        public TileStatus GetTileAhead()
        {
            return GetTileStatusForPosition(transform.forward);
        }

        public TileStatus GetTileBehind()
        {
            return GetTileStatusForPosition(transform.forward * -1f);
        }
        
        /// <summary>
        /// A 1-unit horizontal ray at height 0.75 along offset looks for walls first; only if
        /// nothing blocks does a 2-unit downward ray from above the target point look for floor.
        /// </summary>
        public TileStatus GetTileStatusForPosition(Vector3 offset)
        {
            int wallLayerMask =
                1 << LayerMask.NameToLayer(Layers.Wall) |
                1 << LayerMask.NameToLayer(Layers.WallTrap);
            Vector3 origin = transform.position;
            origin.y = 0.75f;

            RaycastHit hit;

            if (Physics.Raycast(new Ray(origin, offset), out hit, 1.0f, wallLayerMask))
            {
                BaseTrap trap = hit.collider.gameObject.GetComponentInParent<BaseTrap>();
                bool checkForRegularWall = false;

                // Traps flagged for pathfinding are looked through: they count as floor if
                // IsFloorForAI, otherwise only a real Wall behind them blocks.
                if (trap != null && trap.ValidForAIPathfinding == true)
                {
                    checkForRegularWall = true;
                    
                    if (trap.IsFloorForAI)
                    {
                        return TileStatus.Floor;
                    }
                }
                
                if (checkForRegularWall == false)
                {
                    if (hit.collider.gameObject.layer == LayerMask.NameToLayer(Layers.WallTrap))
                    {
                        return TileStatus.WallTrap;
                    }

                    return TileStatus.Wall;
                }
                else
                {
                    // Casts again against Wall alone; if nothing is hit, the code falls through to
                    // the floor check.
                    wallLayerMask = 1 << LayerMask.NameToLayer(Layers.Wall);
                    
                    if (Physics.Raycast(new Ray(origin, offset), out hit, 1.0f, wallLayerMask))
                    {
                        return TileStatus.Wall;
                    }
                }
            }

            // Here offset is a displacement, so with transform.forward the probe starts one unit
            // ahead.
            Vector3 floorOrigin = transform.position + offset;
            floorOrigin.y = 0.75f;
            int floorLayerMask = 1 << LayerMask.NameToLayer(Layers.Floor);

            if (Physics.Raycast(new Ray(floorOrigin, Vector3.down), out hit, 2.0f, floorLayerMask))
            {
                // We need to check lava & water tiles, because their collider is flush with the floor.
                BaseFloor floor = hit.collider.gameObject.GetComponent<BaseFloor>();
                TileIdentifier tileID = hit.collider.gameObject.GetComponent<TileIdentifier>();
                
                if (tileID != null)
                {
                    if (tileID.TileType == LevelGeneration.Tile.Lava ||
                        tileID.TileType == LevelGeneration.Tile.Water)
                    {
                        return TileStatus.Death;
                    }
                }
                    
                // A floor collider without BaseFloor, like a miss below, counts as Death.
                if (floor != null)
                {
                    return TileStatus.Floor;
                }
                else
                {
                    return TileStatus.Death;
                }
            }

            return TileStatus.Death;
        }
        public void CharacterFreezeAnimation()
        {
            
        }

        public void CharacterUnfreezeAnimation()
        {
            // The delayed restart is tagged with this component so OnDisable can cancel it before
            // it fires.
            DOVirtual.DelayedCall(0.5f, StartProcessingRoutine).SetId(this);
        }

        void OnDisable()
        {
            DOTween.Kill(this);
        }
    }
}
