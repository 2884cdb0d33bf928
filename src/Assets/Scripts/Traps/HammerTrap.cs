/*
 * Runs a hammer that, once started, swings and then turns a quarter turn, over and over, until
 * reset. Trigger starts the FireCycle coroutine; TrapGameStart calls it only on the server. Each
 * step of the cycle goes out as a Photon RPC to all clients, so every client plays the fling
 * animation and the rotation tween itself. TrapReset ends the loop, kills any rotation tween and
 * snaps the rotator back to its rest pose of (-90, 0, 0). AnimateGroundHit places a dust effect
 * and a hit sound, and SetOwnerTrapColours tints the hammer meshes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class HammerTrap : ClearFloorTrap
    {
        [SerializeField] private Transform rotator;
        [SerializeField] private Animator animator;
        [SerializeField] private AudioSource hitSound;
        [SerializeField] private AudioSource wooshSound;
        [SerializeField] private ParticleSystem floorHitTemplate;
        [SerializeField] private Transform[] hitLocations;
        [SerializeField] private Transform hitTransform;
        [SerializeField] private Transform wallCheckTransform;
        /// <summary>
        /// Seconds waited after a fling and again after a rotation, so one full loop takes twice
        /// this value.
        /// </summary>
        [SerializeField] private float refireTime = 1.0f;
        /// <summary>
        /// Used as the DOTween duration in seconds, not as a rate.
        /// </summary>
        [SerializeField] private float rotateSpeed;
        
        /// <summary>
        /// Start adds a random extra delay to this once, so it is not re-randomised on reset.
        /// </summary>
        [SerializeField] private float initialFireDelay = 1.0f;

        /// <summary>
        /// Guards against starting two cycles and is the loop condition of FireCycle, so clearing
        /// it ends the loop at its next check.
        /// </summary>
        private bool firing = false;

        private Coroutine fireCycle;

        [SerializeField] protected MeshRenderer[] hammerColourSwapMeshRenderers;

        override protected void Start()
        {
            base.Start();

            // Staggers hammers placed together: with refireTime 1 and a base delay of 1, the first
            // fling comes between 1 and 2 seconds after the cycle starts.
            initialFireDelay += UnityEngine.Random.Range(0.0f, refireTime);
        }

        private IEnumerator FireCycle(float initialFireDelay)
        {
            yield return new WaitForSeconds(initialFireDelay);
            
            while(firing)
            {
                // A wall within one unit in the facing direction skips only this fling; the
                // rotation below still happens.
                if(!CheckForWall())
                {
                    photonView.RPC("RpcFlingHammer", PhotonTargets.All);
                }
                
                yield return new WaitForSeconds(refireTime);
            
                // Sends an absolute target yaw, so all clients tween to the same angle: 0 becomes
                // 90, then 180, then 270, then 360.
                float newRotation = rotator.localRotation.eulerAngles.y;
            
                newRotation += 90.0f;
            
                photonView.RPC("RpcRotate", PhotonTargets.All, newRotation);

                yield return new WaitForSeconds(refireTime);
            }
        }

        [PunRPC]
        void RpcFlingHammer()
        {
            animator.SetTrigger("Fling");
        }

        [PunRPC]
        void RpcRotate(float targetRotation)
        {
            // Keeps the current x and z angles and changes only the yaw.
            Vector3 rotateTo = rotator.localRotation.eulerAngles;
            
            rotateTo.y = targetRotation;
            
            rotator.DOLocalRotate(rotateTo, rotateSpeed);
        }

        public override void Trigger()
        {
            base.Trigger();
            
            if(!firing)
            {
                firing = true;

                // Stops a cycle left over from an earlier trigger, so that only one coroutine
                // drives the hammer.
                if(fireCycle != null)
                {
                    StopCoroutine(fireCycle);
                }
                
                fireCycle = StartCoroutine(FireCycle(initialFireDelay));
            }
        }

        protected override void TrapReset()
        {
            base.TrapReset();
            
            firing = false;
            
            // The coroutine is stopped only on the server, the side that started it in
            // TrapGameStart.
            if(this.isServer())
            {
                if(fireCycle != null)
                {
                    StopCoroutine(fireCycle);
                }
            }
            
            // Without this kill, an unfinished rotate tween would keep turning the rotator after
            // the rest pose is set below.
            DOTween.Kill(rotator);

            rotator.localRotation = Quaternion.Euler(-90.0f, 0.0f, 0.0f);
        }

        protected override void TrapGameStart()
        {
            base.TrapGameStart();

            if(this.isServer())
            {
                Trigger();
            }

            rotator.localRotation = Quaternion.Euler(-90.0f, 0.0f, 0.0f);
        }

        public void PlayWooshSound()
        {
            wooshSound.Play();
        }

        public void AnimateGroundHit()
        {
            Transform bestHitLocation = null;
            
            float minDist = float.MaxValue;

            // Picks the hit point closest to the hammer head. It needs at least one entry in
            // hitLocations, or bestHitLocation stays null.
            for(int i = 0; i < hitLocations.Length; i++)
            {
                float dist = Vector3.Distance(hitTransform.position, hitLocations[i].position);
                
                if(dist < minDist)
                {
                    bestHitLocation = hitLocations[i];
                    
                    minDist = dist;
                }
            }
            
            RaycastHit hit = new RaycastHit();
            
            // Turns the layer index into a bit mask, so the raycast sees only floor colliders.
            int layer = 1 << LayerMask.NameToLayer(Layers.Floor);
            
            // Shows the effect only when floor lies within 0.25 units below the chosen point.
            if(Physics.Raycast(new Ray(bestHitLocation.position, Vector3.down), out hit, 0.25f, layer))
            {
                BaseFloor floor = hit.collider.gameObject.GetComponent<BaseFloor>();
                
                if(floor != null && floor.IsVisible)
                {
                    ParticleSystem particle = Instantiate(floorHitTemplate);
                    
                    particle.gameObject.SetActive(true);
                    
                    particle.transform.position = bestHitLocation.position;
                    
                    particle.Play();
                    
                    hitSound.PlayWithPitch(UnityEngine.Random.Range(0.8f, 1.2f));
                }
            }
        }
        
        private bool CheckForWall()
        {
            RaycastHit hit = new RaycastHit();
            
            int layer = 1 << LayerMask.NameToLayer(Layers.Wall);

            Vector3 direction = wallCheckTransform.position - transform.position;

            // Casts one unit from the trap toward wallCheckTransform and checks only the wall
            // layer.
            if(Physics.Raycast(new Ray(transform.position, direction), out hit, 1.0f, layer))
            {
                return true;
            }

            return false;
        }

        protected override void SetOwnerTrapColours(Color mainColour)
        {
            base.SetOwnerTrapColours(mainColour);

            // One tinted copy of the first renderer's second material is shared by all renderers.
            // Each renderer needs at least two materials.
            Material newMaterial = null;

            foreach(MeshRenderer colourSwapMeshRenderer in hammerColourSwapMeshRenderers)
            {
                if(newMaterial == null)
                {
                    newMaterial = new Material(colourSwapMeshRenderer.materials[1]);
                    newMaterial.color = mainColour;
                }

                // The materials getter returns an array, so the changed array must be assigned
                // back for the swap to apply.
                Material[] materials = colourSwapMeshRenderer.materials;
                materials[1] = newMaterial;

                colourSwapMeshRenderer.materials = materials;
            }
        }
    }
}
