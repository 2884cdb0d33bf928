/*
 * Extends the pit trap with lava visuals. When the floor opens it shows the lava pit and turns on
 * particle emission, and reset turns both off again after the base reset. Either reference may be
 * unset, and each is checked for null.
 */
using UnityEngine;

namespace com.lordelix.TIAD
{

public class LavaTrap : PitTrap
{
    [SerializeField]
    private ParticleSystem particles;

    [SerializeField] private GameObject lavaPitObject;

    public override void OnFloorTrapOpened()
    {
        base.OnFloorTrapOpened();

        if (lavaPitObject != null) {
            lavaPitObject.gameObject.SetActive(true);
        }

        if (particles != null) {
            particles.gameObject.SetActive(true);
            // The emission module is a struct view onto the particle system, so setting enabled on
            // the copy still changes the system.
            ParticleSystem.EmissionModule em = particles.emission;
            em.enabled = true;
        }
    }

    protected override void TrapReset()
    {
        base.TrapReset();
        
        if (particles != null) {
            ParticleSystem.EmissionModule em = particles.emission;
            // Emission is switched off before the object is deactivated, so the next opening
            // starts from a known state.
            em.enabled = false;
            particles.gameObject.SetActive(false);
        }

        if (lavaPitObject != null) {
            lavaPitObject.gameObject.SetActive(false);
        }
    }
}

}
