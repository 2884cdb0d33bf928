/*
 * Makes an NPC stand idle until its vision area reports a player, then chase that player by
 * steering toward the first node of a freshly calculated path. The vision callback moves the state
 * from Idle to Following, stores the target and starts processing. ProcessInput then recalculates
 * the path on every call. OnEnable clears the target and state, so a re-enabled NPC waits to be
 * spotted again.
 */
using UnityEngine;
using System.Collections.Generic;

namespace com.lordelix.TIAD
{
    public class FollowerNPCInput : BaseNPCInput
    {
        public enum State
        {
            Idle,
            Following,
            Done,
        }

        [SerializeField]
        VisionArea visionArea;

        [SerializeField]
        ParticleSystem exclamationParticle;

        [SerializeField]
        AudioSourceController chargeSounds;
        
        Transform targetPlayer;
        State currentState;

        void Start()
        {
            // Subscribed once in Start, not in OnEnable, so re-enabling the NPC does not add a
            // second handler.
            visionArea.OnPlayerEnteredVision += OnPlayerEnteredVision;
        }

        protected override void OnEnable()
        {
            targetPlayer = null;
            currentState = State.Idle;
            
            base.OnEnable();
        }

        void OnPlayerEnteredVision(GameObject player)
        {
            switch (currentState)
            {
                // Only an Idle NPC reacts. VisionArea raises this on every trigger stay, so later
                // sightings while Following are ignored.
                case State.Idle:
                    currentState = State.Following;
                    targetPlayer = player.transform;
                    exclamationParticle.Play();
                    chargeSounds.Play();
                    StartProcessingRoutine();
                    break;
            }
        }

        protected override CharacterMoveDirection? ProcessInput()
        {
            if (targetPlayer != null && currentState == State.Following)
            {
                List<AIPathfinding.Node> path = AIPathfinding.Instance.CalculatePath(
                                                                                     transform.position,
                                                                                     targetPlayer.position
                                                                                    );

                if (path != null && path.Count > 0)
                {
                    AIPathfinding.Node nextNode = path[0];

                    // Node positions are 2D, with their y mapped onto world z.
                    Vector3 offset = new Vector3(nextNode.position.x, 0.0f, nextNode.position.y) - transform.position;

                    // The larger axis wins and ties go to z: an offset of (2, 0, -3) gives
                    // Backward, and a zero offset also gives Backward.
                    if (Mathf.Abs(offset.x) > Mathf.Abs(offset.z))
                    {
                        if (offset.x > 0.0f)
                        {
                            return CharacterMoveDirection.Right;
                        }
                        else
                        {
                            return CharacterMoveDirection.Left;
                        }
                    }
                    else
                    {
                        if (offset.z > 0.0f)
                        {
                            return CharacterMoveDirection.Forward;
                        }
                        else
                        {
                            return CharacterMoveDirection.Backward;
                        }
                    }
                }
            }

            return null;
        }
    }
}
