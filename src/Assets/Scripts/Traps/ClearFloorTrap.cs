/*
 * Turns a trap into a floor-clearing piece: when placed, it casts a ray straight down through its
 * position and removes the floor tiles it hits, and optionally traps too. It takes on the replaced
 * floor's material and, if asked, its foliage. The material id and a foliage flag are sent through
 * Photon serialization. Receivers re-apply the material through ApplyFloorMaterials, which may
 * start a coroutine that borrows foliage from the scene for late joiners. When removed with
 * replaceFloor, it places a single floor or lava tile through an RPC.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;
using System.Collections;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{

public class ClearFloorTrap : BaseTrap
{
    /// <summary>
    /// When true, every hit is handed to RemoveTile with no BaseFloor check and no material or
    /// foliage handling.
    /// </summary>
    [SerializeField] private bool allInLayer = false;

    /// <summary>
    /// Adds the wall-trap layer to the ray mask, and any hit with a BaseTrap in its parents is
    /// hidden for removal instead of being treated as floor.
    /// </summary>
    [SerializeField] private bool clearTraps = false;

    [SerializeField] public Renderer floorRenderer;
    [SerializeField] private Renderer[] secondaryFloorRenderers;

    [SerializeField] private bool keepFoliage = false;
    [SerializeField] protected bool explodeIntoLava = false;

    protected Transform foliageTransform;

    /// <summary>
    /// Guards RemoveTrap so the replacement tile is placed at most once.
    /// </summary>
    private bool spawnedFloor = false;
    /// <summary>
    /// Set on the placing side by UpdateFoliage and serialized to others; ApplyFloorMaterials needs
    /// it true to start the late-join foliage search.
    /// </summary>
    private bool serverHasFoliage = false;
    private bool doneInitialFloorMaterials = false;
    
    /// <summary>
    /// -1 means no material yet; receivers ignore -1.
    /// </summary>
    private int floorMaterialId = -1;

        protected override void OnTrapPlaced()
    {
        Vector3 checkPos = transform.position;
        // The ray starts 99.5 above the trap and runs 1000 down, so it reaches 900.5 below.
        checkPos.y += 99.5f;

        Ray checkRay = new Ray(checkPos, Vector3.down);
        LayerMask mask = Layers.GetLayerMask(Layers.Floor);
        if (clearTraps) {
            mask |= Layers.GetLayerMask(Layers.WallTrap);
        }

        // Triggers are included and RaycastAll gives hits in no set order.
        RaycastHit[] hits = Physics.RaycastAll(checkRay, 1000f, mask, QueryTriggerInteraction.Collide);
        foreach (RaycastHit hit in hits) {
            // Skip this trap's own collider and its direct children.
            if (hit.collider.gameObject == gameObject || hit.collider.transform.parent == transform) {
                continue;
            }

            if (clearTraps) {
                BaseTrap removeTrap = hit.collider.gameObject.GetComponentInParent<BaseTrap>();
                if (removeTrap) {
                    ExecuteEvents.Execute<ITrapEventHandler>(removeTrap.gameObject, null, (x, y) => x.HideTrapForRemoval(true));
                    continue;
                }
            }
            
            if (allInLayer) {
                LevelGeneration.Instance.RemoveTile(hit.collider.gameObject);
            }
            else {
                BaseFloor baseFloor = hit.collider.gameObject.GetComponent<BaseFloor>();

                if (baseFloor != null) {
                    // Set before the material update so ApplyFloorMaterials does not start the
                    // late-join coroutine on the placing side.
                    doneInitialFloorMaterials = true;

                    // update our floor material before moving foliage, so we don't snatch an old map's foliage
                    UpdateToOldFloorMaterial(hit.collider.gameObject);

                    BaseTrap trap = baseFloor.gameObject.GetComponentInParent<BaseTrap>();

                    if (keepFoliage) {
                        // If the floor belongs to a trap, foliage is searched from that trap's
                        // root instead of the collider.
                        UpdateFoliage(trap != null ? trap.gameObject : hit.collider.gameObject);
                    }

                    if (trap) {
                        ExecuteEvents.Execute<ITrapEventHandler>(trap.gameObject, null, (x, y) => x.HideTrapForRemoval(true));

                    }
                    else if (this.isServer() && LevelGeneration.Instance != null) {
                        LevelGeneration.Instance.RemoveTile(baseFloor.gameObject);
                    }
                    else {
                        LevelGeneration.AnimatedDestroy(baseFloor.gameObject);
                    }
                }
            }
        }
        base.OnTrapPlaced();
    }

    private void UpdateToOldFloorMaterial(GameObject oldObject) {
        if (floorRenderer != null) {
            ClearFloorTrap oldClearFloorTrap = oldObject.GetComponentInParent<ClearFloorTrap>();
            if (oldClearFloorTrap != null && oldClearFloorTrap.floorRenderer != null) {
                // Copies a replaced clear-floor trap's floorRenderer material, so stacked traps
                // keep the first floor's look.
                ApplyFloorMaterials(oldClearFloorTrap.floorRenderer.sharedMaterial);
            }
            else {
                Renderer renderer = oldObject.GetComponent<Renderer>();
                if (renderer != null) {
                    ApplyFloorMaterials(renderer.sharedMaterial);
                }
            }
        }
    }

    private void ApplyFloorMaterials(Material newMaterial) {
        // The id is what OnPhotonSerializeView sends, so peers can look the material up again.
        floorMaterialId = FloorMaterialLibrary.GetIDForMaterial(newMaterial);
        floorRenderer.material = newMaterial;

        foreach(Renderer secondaryFloorRenderer in secondaryFloorRenderers) {
            secondaryFloorRenderer.material = newMaterial;
        }

        // Runs only on the first application; later material changes skip the foliage check.
        if (doneInitialFloorMaterials == false) {
            if (keepFoliage && foliageTransform == null && serverHasFoliage && FloorMaterialLibrary.IsGrassMaterial(newMaterial)) {
                // allowed some time for foliage to load from the old map if this was a map remove trap
                StartCoroutine(ApplyLateJoinFoliage());
            }

            doneInitialFloorMaterials = true;
        }
    }

    // if you join late in the game and the server has foliage, then we'll be given foliage a few seconds after being born
    private IEnumerator ApplyLateJoinFoliage() {
        int loopCount = 0;
        while (true) {
            GameObject[] foliage = GameObject.FindGameObjectsWithTag(Tags.Foliage);
            if (foliage.Length > 0) {
                // if we didn't previously have foliage, then give us a map's worth of unchosen foliage!

                GameObject foliageObject = UnityEngine.Object.Instantiate(foliage[UnityEngine.Random.Range(0, foliage.Length)]);
                Vector3 position = foliageObject.transform.position;

                foliageTransform = foliageObject.transform;
                Transform foliageParent = floorRenderer != null ? floorRenderer.transform : this.transform;

                foliageTransform.SetParent(foliageParent);
                // SetParent keeps world position, so only x and z are moved to the parent's
                // origin.
                Vector3 newPosition = foliageTransform.localPosition;
                newPosition.x = 0;
                newPosition.z = 0;
                foliageTransform.localPosition = newPosition;
                break;
            }
            else {
                loopCount++;
                if (loopCount < 10) {
                    yield return new WaitForSeconds(0.5f);
                }
                else {
                    break;
                }
            }
        }
    }

    private void UpdateFoliage(GameObject oldObject) {
        // The name must match exactly and the root object itself is also checked.
        foliageTransform = GetChildTransformRecursive(oldObject, "Foliage");

        if (foliageTransform != null) {
            serverHasFoliage = true;

            // pull the existing foliage into the new transform
            Vector3 oldPos = oldObject.transform.position;
            // If the old object's y is not within 0.1 of 0.4 (y = 1 gives 0.6), it is snapped to 0
            // before its foliage is reparented.
            if (Mathf.Abs(oldPos.y - 0.4f) > 0.1f) {
                oldPos.y = 0;
                oldObject.transform.position = oldPos;
            }
            Transform parentTrans = floorRenderer != null ? floorRenderer.transform : base.transform;

            foliageTransform.SetParent(parentTrans);
        }
        else {
            serverHasFoliage = false;
        }
    }

    private static Transform GetChildTransformRecursive(GameObject fromGameObject, string withName) {
        // Includes the root's own Transform and, by default, skips inactive children.
        Transform[] ts = fromGameObject.transform.GetComponentsInChildren<Transform>();
        foreach (Transform t in ts) {
            if (t.gameObject.name == withName) return t;
        }
        return null;
    }

    public override void RemoveTrap(bool replaceFloor = false, bool animate = true)
    {
        base.RemoveTrap(replaceFloor, animate);
        
        // Skipped during replay playback, and only done once.
        if (replaceFloor && ReplaySystem.Instance.CurrentState != ReplaySystem.State.Replaying && spawnedFloor == false) {
            spawnedFloor = true;
            LevelGeneration.Tile type = explodeIntoLava ? LevelGeneration.Tile.Lava : LevelGeneration.Tile.Floor;
            // The RPC places the tile on every client, and SetMapDataTile records it in the map
            // data.
            LevelGeneration.Instance.photonView.RPC("RpcGamePlaceTile", PhotonTargets.All, new object[] { type, transform.position, true, 0f, 0f, 0f });
            LevelGeneration.Instance.SetMapDataTile(type, transform.position);
        }
    }

    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        base.OnPhotonSerializeView(stream, info);
        // The write order (bool, then int) must match the read order below.
        if (stream.isWriting) {
            stream.SendNext(serverHasFoliage);
            stream.SendNext(floorMaterialId);
        }
        else {
            serverHasFoliage = (bool)stream.ReceiveNext();
            
            int receivedMaterialId = (int)stream.ReceiveNext();
            // Re-applies only when a real id arrives that differs from the current one.
            if (receivedMaterialId != -1 && receivedMaterialId != floorMaterialId) {
                ApplyFloorMaterials(FloorMaterialLibrary.GetMaterialForID(receivedMaterialId));
            }
        }
    }
}

}
