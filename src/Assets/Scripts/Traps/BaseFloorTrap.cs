/*
 * Adds a cooldown and shared trigger effects to a floor trap. Trigger runs the base trigger and
 * sends an RPC, so FloorTrapTriggered plays on every client, then starts a cooldown that Update
 * counts down. Subclasses override FloorTrapTriggered and call base to keep the sound and
 * particles.
 */
using UnityEngine;

namespace com.lordelix.TIAD
{
public class BaseFloorTrap : ClearFloorTrap
{   
    [SerializeField] protected float retriggerDelay = 0;
    [SerializeField] protected AudioSource triggeredSound;
    [SerializeField] private ParticleSystem triggeredParticle;
    [SerializeField] protected float triggerDelay = 1f;

    private float retriggerTime;

    public override void Trigger()
    {
        // While the cooldown is still positive, further triggers on this instance are ignored.
        if (retriggerTime > 0) {
            return;
        }

        base.Trigger();

        photonView.RPC("RpcFloorTrapTriggered", PhotonTargets.All);
        // With the default retriggerDelay of 0 the cooldown never blocks, because the check above
        // needs a positive value.
        retriggerTime = retriggerDelay;
    }

    protected virtual void Update() {
        if (retriggerTime > 0) {
            retriggerTime -= Time.deltaTime;
        }
    }

    [PunRPC]
    protected void RpcFloorTrapTriggered() {
        FloorTrapTriggered();
    }

    protected virtual void FloorTrapTriggered() {
        if (triggeredSound != null) {
            triggeredSound.Play();
        }
        if (triggeredParticle != null) {
            triggeredParticle.Play();
        }
    }

    protected override void TrapReset() {
        base.TrapReset();
    }
}

}
