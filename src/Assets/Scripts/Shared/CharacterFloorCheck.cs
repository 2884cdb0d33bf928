/*
 * After each finished move and on every idle tick, raycasts straight down from a helper point to
 * find a floor. A hit on an object carrying BaseFloor notifies that floor with this character;
 * anything else raises a fall event on this character's own state handlers, local or remote
 * depending on game authority.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
    public class CharacterFloorCheck : Photon.PunBehaviour, ICharacterMoveListenerHandler
    {
        [SerializeField]
        private Transform floorHelper;
        [SerializeField]
        private float floorCheckDistance = 2f;

        public void MovementFinished()
        {
            CheckFloor();
        }

        public void MovementStarted()
        {
        }

        public void JumpingStarted()
        {
        }

        public void IdleTick()
        {
            CheckFloor();
        }

        private void CheckFloor()
        {
            // Single-layer bit mask so only floor-layer colliders are hit; layer 8 gives 256.
            int maskLayer = 1 << LayerMask.NameToLayer(Layers.Floor);
            RaycastHit floorHit;
            bool foundFloor = true;
            if (Physics.Raycast(new Ray(floorHelper.position, Vector3.down), out floorHit, floorCheckDistance, maskLayer))
            {
                BaseFloor floor = floorHit.collider.gameObject.GetComponent<BaseFloor>();
                if (floor != null)
                {
                    floor.OnFloorEnter(this.gameObject);
                    foundFloor = true;
                }
                else
                {
                    foundFloor = false;
                }
            }
            else
            {
                foundFloor = false;
            }

            // A floor-layer collider without BaseFloor counts the same as no hit.
            if (!foundFloor)
            {
                // Only the instance with game authority reports a local fall; other copies report
                // a remote one.
                if (this.HasGameAuthority())
                {
                    ExecuteEvents.Execute<ICharacterStateHandler>(gameObject, null,
                    (x, y) => x.OnLocalPlayerFall());
                }
                else
                {
                    ExecuteEvents.Execute<ICharacterStateHandler>(gameObject, null,
                    (x, y) => x.OnRemotePlayerFall());
                }

            }
        }

        public void MovementRequestFailed()
        {
        }
    }
}
