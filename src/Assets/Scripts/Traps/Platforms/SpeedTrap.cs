/*
 * Acts as a floor pad that, when triggered, gives a speed boost to each living character within
 * 0.8 units of it horizontally. Its idle particles stay off until TrapReset turns them back on. It
 * gathers candidates from PlayerHelper and from NPC-tagged objects, and checks only those that
 * carry NetPlayer.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class SpeedTrap : BaseFloorTrap
    {
        [SerializeField] private ParticleSystem[] particles;

        private float speedDistance = 0.8f;

        protected override void FloorTrapTriggered()
        {
            base.FloorTrapTriggered();

            ApplySpeed();

            foreach(ParticleSystem particle in particles)
            {
                // Writing through this module handle changes the live particle system, not a
                // detached copy.
                ParticleSystem.EmissionModule emission = particle.emission;
                emission.enabled = false;
            }
        }

        protected override void TrapReset()
        {
            base.TrapReset();

            foreach(ParticleSystem particle in particles)
            {
                ParticleSystem.EmissionModule emission = particle.emission;
                emission.enabled = true;
            }
        }

        protected void ApplySpeed()
        {
            List<GameObject> allPlayers = new List<GameObject>(PlayerHelper.GetPlayers());
            
            foreach(GameObject npc in GameObject.FindGameObjectsWithTag(Tags.NPC))
            {
                allPlayers.Add(npc);
            }

            foreach(GameObject player in allPlayers)
            {
                NetPlayer playerNet = player.GetComponent<NetPlayer>();
                if(playerNet != null)
                {
                    CharacterMovement charMove = player.GetComponent<CharacterMovement>();
                    
                    // Characters that are dead are skipped before any distance is measured.
                    if(charMove.Dead)
                    {
                        continue;
                    }
                    
                    float distance = 0.0f;

                    Transform playerTransform = player.transform;

                    Vector3 playerPosition = playerTransform.position;
                    Vector3 platformPosition = transform.position;

                    // Height is ignored: a character at (0.6, 3, 0.6) is about 0.85 from a pad at
                    // the origin, outside 0.8, so it gets no boost.
                    playerPosition.y = platformPosition.y = 0.0f;

                    distance = Vector3.Distance(playerPosition, platformPosition);

                    if(distance < speedDistance)
                    {
                        ApplySpeedBoost(charMove);
                    }
                }
            }
        }

        private void ApplySpeedBoost(CharacterMovement charMove)
        {
            // Passes a fixed argument of 12, the same for every character boosted.
            charMove.ApplySpeedBoost(12.0f);
        }
    }
}
