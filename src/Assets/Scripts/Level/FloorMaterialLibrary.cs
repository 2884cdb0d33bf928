using UnityEngine;
using System.Collections.Generic;

namespace com.lordelix.TIAD {
    // Levels save material data in Bytes which is limited to a max value of 255
    // This in combination with floors having two materials we need to save
    // floor material data differently
    [CreateAssetMenu(fileName = "Floor Material Library", menuName = "New Floor Mat Library", order = 2025)]
    public class FloorMaterialLibrary : ScriptableObject {
        static FloorMaterialLibrary instance = null;
        static FloorMaterialLibrary Instance {
            get {
                if (instance == null) {
                    // Loaded lazily from Resources on first use. If no asset exists at this path,
                    // it stays null and every lookup below throws.
                    instance = Resources.Load<FloorMaterialLibrary>("Environment/FloorMaterials");
                }
                return instance;
            }
        }
        [SerializeField]
        Material[] materials;
        [SerializeField]
        List<Material> grassMaterials;

        public static Material GetMaterialForID(int id) {
            // -1 means no material, the same value GetIDForMaterial returns when it finds nothing.
            // Any other id must be a valid index.
            if (id == -1) {
                return null;
            }
            return Instance.materials[id];
        }

        public static int GetIDForMaterial(Material material) {
            Material[] materials = Instance.materials;
            // Compares by reference; a material listed twice always maps to its first index.
            for (int i = 0; i < materials.Length; i++) {
                if (materials[i] == material) {
                    return i;
                }
            }

            return -1;
        }

        public static bool IsGrassMaterial(Material material) {
            return Instance.grassMaterials.Contains(material);
        }
    }
}
