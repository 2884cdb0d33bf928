/*
 * Freezes nearby characters when the floor trap fires. It grows an ice layer, hides any foliage
 * and starts a short coroutine. After 0.1 seconds the coroutine sends a freeze action for each
 * live player or NPC within freezeDistance, ignoring height. Only characters whose NetPlayer
 * reports game authority on this instance are frozen, and nothing is frozen in replay state.
 * TrapReset hides the ice and shows the foliage again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace com.lordelix.TIAD
{

public class FreezeTrap : BaseFloorTrap
{
    [SerializeField]
    private Transform iceLayer;

    [SerializeField]
    private float freezeDistance = 3f;

    [SerializeField]
    private float freezeDuration = 1.5f;

    protected override void FloorTrapTriggered()
    {
        base.FloorTrapTriggered();

        StartCoroutine(FreezeDelay());

        iceLayer.gameObject.SetActive(true);
        // The ice is flattened to zero in x and z first, so the tween below grows it from nothing
        // while keeping its height. Over 0.25 s it overshoots slightly with OutBack.
        iceLayer.localScale = new Vector3(0, iceLayer.localScale.y, 0);
        iceLayer.DOScale(new Vector3(1, iceLayer.localScale.y, 1), 0.25f).SetEase(Ease.OutBack);

        if (foliageTransform != null) {
            foliageTransform.gameObject.SetActive(false);
        }
    }

    protected override void TrapReset()
    {
        base.TrapReset();

        iceLayer.gameObject.SetActive(false);

        if (foliageTransform != null) {
            foliageTransform.gameObject.SetActive(true);
        }
    }

    private IEnumerator FreezeDelay() {
        yield return new WaitForSeconds(0.1f);
        FreezePlayers();
    }

    private void FreezePlayers()
    {
        if (GameController.Instance.IsReplayState())
            return;

        // Targets are every object returned by PlayerHelper.GetPlayers plus every object tagged as
        // an NPC.
        List<GameObject> targets = new List<GameObject>(PlayerHelper.GetPlayers());
        foreach(GameObject npc in GameObject.FindGameObjectsWithTag(Tags.NPC)) {
            targets.Add(npc);
        }

        foreach(GameObject objectActor in targets) {
            NetPlayer photonActor = objectActor.GetComponent<NetPlayer>();
            // FloorTrapTriggered runs on every client, so this check limits the freeze to
            // characters this instance has authority over. Objects without a NetPlayer are
            // skipped.
            if (photonActor != null && photonActor.HasGameAuthority()) { 
                CharacterMovement charMove = objectActor.GetComponent<CharacterMovement>();
                if (charMove.Dead) continue;
                float distance = 0;

                Transform characterTrans = objectActor.transform;
                Vector3 characterPosition = characterTrans.position;
                Vector3 freezePosition = transform.position;
                // Zeroing both y values measures distance on the ground plane. A character at (2,
                // 1, 1) and a trap at (0, 0, 0) are √5 ≈ 2.24 apart, which is within the default
                // 3.
                characterPosition.y = freezePosition.y = 0;
                distance = Vector3.Distance(characterPosition, freezePosition);

                if (distance < freezeDistance) {
                    FreezeCharacter(charMove);
                }
            }
        }
    }

    private void FreezeCharacter(CharacterMovement charMove) {

        Vector3 pos = transform.position;
        // The freeze position is the trap's x and z at a fixed height of 0.5.
        pos.y = 0.5f;

        Actions.SendAction(new CharacterFreezeAction(charMove, pos, freezeDuration));
    }
}

}
