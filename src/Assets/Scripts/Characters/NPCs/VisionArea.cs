/*
 * Raises OnPlayerEnteredVision whenever a living player character touches this trigger and no wall
 * blocks a horizontal ray to it. Because the check runs on both trigger enter and stay,
 * subscribers receive the event repeatedly while the player stays visible.
 */
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class VisionArea : MonoBehaviour
    {
        [SerializeField]
        Transform lineOfSightTransform;

        public System.Action<GameObject> OnPlayerEnteredVision;

        void OnTriggerEnter(Collider collider)
        {
            PerformVisionChecK(collider);
        }

        void OnTriggerStay(Collider collider)
        {
            PerformVisionChecK(collider);
        }

        void PerformVisionChecK(Collider collider)
        {
            // Looking in parents lets a child collider of the character count.
            CharacterMovement characterMovement = collider.gameObject.GetComponentInParent<CharacterMovement>();
                    
            if (characterMovement != null && Tags.IsPlayerCharacter(characterMovement.gameObject) && characterMovement.Dead == false)
            {
                GameObject playerObject = characterMovement.gameObject;

                if (LineofSightCheck(playerObject.transform))
                {
                    if (OnPlayerEnteredVision != null)
                    {
                        OnPlayerEnteredVision(playerObject);
                    }
                }
            }
        }

        bool LineofSightCheck(Transform target)
        {
            // Without a sight origin, any player in the trigger counts as seen.
            if (lineOfSightTransform == null)
            {
                return true;
            }
        
            Vector3 targetPosition = target.position - lineOfSightTransform.position;
            targetPosition.y = 0;
        
            Vector3 origin = lineOfSightTransform.position;
            // The ray runs at a fixed height of 0.75 over the flattened distance: from (0,0,0) to
            // a target at (3,2,4), it travels 5 units along (0.6,0,0.8).
            origin.y = 0.75f;
        
            if (Physics.Raycast(
                                origin,
                                targetPosition.normalized,
                                targetPosition.magnitude,
                                Layers.GetLayerMask(Layers.Wall) | Layers.GetLayerMask(Layers.WallTrap),
                                QueryTriggerInteraction.Ignore
                               ))
            {
                return false;
            }
        
            return true;
        }
    }
}
