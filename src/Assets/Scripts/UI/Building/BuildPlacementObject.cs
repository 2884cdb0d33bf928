/*
 * Marks where a trap will be placed while building. Each frame it decides whether the spot is
 * valid by running every registered area check. In temporary mode it hides its own renderers,
 * placement particles and tutorial markers, and also the renderers of area checks registered
 * later. PlacementMaterialChange reads IsValidPosition to colour the preview.
 */
using System.Collections.Generic;
using com.lordelix.TIAD.UI;
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class BuildPlacementObject : MonoBehaviour
    {
        [SerializeField] private TrapData trapData;
        
        private bool validPosition = false;
        
        private bool temporary = false;

        public Color PlayerColour;

        private List<BaseAreaCheck> registeredAreaChecks = new List<BaseAreaCheck>();
        
        public bool IsHidden()
        {
            // Returns false when no trapData is assigned.
            return trapData != null && trapData.Hidden;
        }
        
        public void SetTemporary()
        {
            temporary = true;
            
            MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
            
            foreach(MeshRenderer renderer in renderers)
            {
                renderer.enabled = false;
            }
            
            BuildPlacementParticle[] particles = GetComponentsInChildren<BuildPlacementParticle>();
            foreach(BuildPlacementParticle particle in particles)
            {
                particle.enabled = false;
            }

            TutorialMarker[] markers = GetComponentsInChildren<TutorialMarker>();
            foreach(TutorialMarker marker in markers)
            {
                marker.enabled = false;
            }
        }
        
        public bool IsValidPosition()
        {
            return validPosition;
        }
        
        private void Awake()
        {
            BoxCollider boxCollider = GetComponent<BoxCollider>();
            
            if(boxCollider != null)
            {
                // Enlarges the pick area: a box of size 1 becomes 3 on mobile and 1.5 elsewhere.
                boxCollider.size *= Application.isMobilePlatform ? 3.0f : 1.5f;
            }
        }

        void Start()
        {
        }

        void Update()
        {
            CheckValidity();
        }

        public void CheckValidity()
        {
            // Runs every check even after one fails, so each check runs every frame. With no
            // checks registered, the spot counts as valid.
            validPosition = true;

            foreach(BaseAreaCheck areaCheck in registeredAreaChecks)
            {
                if(!areaCheck.PerformCheck())
                {
                    validPosition = false;
                }
            }
        }

        public void RegisterAreaCheck(BaseAreaCheck area)
        {
            registeredAreaChecks.Add(area);

            // A check registered after SetTemporary is hidden here as well, since SetTemporary
            // only reached the children that existed at that time.
            if(temporary)
            {
                MeshRenderer[] childRenderers = area.GetComponentsInChildren<MeshRenderer>();
                
                foreach(MeshRenderer childRenderer in childRenderers)
                {
                    childRenderer.enabled = false;
                }
            }
        }
    }
}
