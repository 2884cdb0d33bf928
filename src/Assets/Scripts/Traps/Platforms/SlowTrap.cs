/*
 * Spreads a goo layer over the tile and hides its foliage when the floor trap fires, and undoes
 * both on reset. Every frame it also gathers the players and every object tagged NPC. It slows
 * each living one that has a NetPlayer component and stands within slowDistance of the tile,
 * measured on the horizontal plane.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class SlowTrap : BaseFloorTrap
    {
        [SerializeField] private Transform gooLayer;
        [SerializeField] private float slowDuration = 1.5f;
        private float slowDistance = 0.8f;

        protected override void FloorTrapTriggered()
        {
            base.FloorTrapTriggered();

            gooLayer.gameObject.SetActive(true);
            gooLayer.localScale = new Vector3(0.0f, gooLayer.localScale.y, 0.0f);
            // Grows only X and Z, from zero to one over 0.25 seconds with an overshooting ease,
            // and keeps the layer's current Y scale.
            gooLayer.DOScale(new Vector3(1.0f, gooLayer.localScale.y, 1.0f), 0.25f).SetEase(Ease.OutBack);

            if(foliageTransform != null)
                foliageTransform.gameObject.SetActive(false);
        }

        protected override void TrapReset()
        {
            base.TrapReset();

            gooLayer.gameObject.SetActive(false);

            if(foliageTransform != null)
                foliageTransform.gameObject.SetActive(true);
        }

        protected override void Update()
        {
            base.Update();
            
            List<GameObject> allPlayers = new List<GameObject>(PlayerHelper.GetPlayers());
            
            foreach(GameObject npc in GameObject.FindGameObjectsWithTag(Tags.NPC))
            {
                allPlayers.Add(npc);
            }

            foreach(GameObject player in allPlayers)
            {
                NetPlayer playerNet = player.GetComponent<NetPlayer>();
                // Objects without a NetPlayer component are skipped, including tagged NPCs that
                // lack one.
                if(playerNet != null)
                {
                    CharacterMovement charMove = player.GetComponent<CharacterMovement>();
                    
                    if(charMove.Dead)
                    {
                        continue;
                    }
                    
                    float distance = 0.0f;

                    Transform playerTransform = player.transform;

                    Vector3 playerPosition = playerTransform.position;
                    Vector3 platformPosition = transform.position;
                    
                    // Zeroing both heights makes the check horizontal: a player at (0.5, 2, 0.5)
                    // over a tile at the origin is about 0.71 away, which is under 0.8, so that
                    // player is slowed.
                    playerPosition.y = platformPosition.y = 0.0f;

                    distance = Vector3.Distance(playerPosition, platformPosition);

                    if(distance < slowDistance)
                    {
                        SlowCharacter(charMove);
                    }
                }
            }
        }

        private void SlowCharacter(CharacterMovement charMove)
        {
            charMove.ApplySlow(5.0f);
        }
    }
}
