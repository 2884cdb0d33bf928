/*
 * Colours a preview mesh by the validity of the parent BuildPlacementObject. The mesh changes only
 * when that validity flips. In local multiplayer it uses the player colour instead of the two
 * materials.
 */
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class PlacementMaterialChange : MonoBehaviour
    {
        [SerializeField] private Material validMaterial;
        [SerializeField] private Material invalidMaterial;
        
        private MeshRenderer localRenderer;

        private BuildPlacementObject currentBuildPlacementObject;

        private BuildPlacementObject ActiveBuildPlacementObject
        {
            get
            {
                if(currentBuildPlacementObject == null)
                {
                    // Looks up the parent lazily and caches it, so the search repeats only while
                    // no parent is found.
                    currentBuildPlacementObject = transform.GetComponentInParent<BuildPlacementObject>();
                }
                
                return currentBuildPlacementObject;
            }
        }

        /// <summary>
        /// Starts as true, so a spot that is valid from the start leaves the material as it is.
        /// </summary>
        private bool isValid = true;

        void Start()
        {
            localRenderer = GetComponent<MeshRenderer>();
            
            UpdateMaterial();
        }

        void Update()
        {
            UpdateMaterial();
        }

        private void UpdateMaterial()
        {
            if(ActiveBuildPlacementObject == null)
            {
                return;
            }
            
            if(isValid != ActiveBuildPlacementObject.IsValidPosition())
            {
                isValid = ActiveBuildPlacementObject.IsValidPosition();
                
                if(GameController.IsLocalMultiplayer)
                {
                    // Accessing material gives this renderer its own copy of the material, so the
                    // tint does not reach other renderers.
                    localRenderer.material.color = ActiveBuildPlacementObject.PlayerColour;
                }
                else
                {
                    localRenderer.material = isValid ? validMaterial : invalidMaterial;
                }
            }
        }
    }
}
