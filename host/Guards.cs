// The three guard-spawner level traps and their NPC guards: CharacterMovement driven by a patrol, charge or follow input.
using System;
using com.lordelix.TIAD;
using UnityEngine;

namespace Host {
    public static class Guards {
        // Sword guards patrol their line, spear guards charge at a player they see, axe guards follow one.
        public static void Register(TrapData sword, TrapData spear, TrapData axe) {
            Spawner<LinePatrolNPCInput>(sword, "SwordGuard", 0.3f, null);
            Spawner<LineChargerNPCInput>(spear, "SpearGuard", 0.05f, (guard, input) => {
                Build.Set(input, "visionArea", Vision(guard, new Vector3(0f, 2.5f, 20f), new Vector3(4f, 5f, 35f)));
                GameObject spearObject = Build.Object("Spear", guard.transform, new Vector3(0f, 2.5f, 0f));
                GameObject killzone = Build.Object("SpearKillzone", spearObject.transform, new Vector3(0f, 0f, 4f));
                Build.Box(killzone, new Vector3(3f, 4f, 3f), true);
                Build.Add<KillTouch>(killzone, "allowTrigger", true, "killNPCs", false);
                Build.Set(input, "spearTransform", spearObject.transform);
                Build.Set(input, "killzone", killzone);
                Alert(guard, input);
            });
            Spawner<FollowerNPCInput>(axe, "AxeGuard", 0.2f, (guard, input) => {
                Build.Set(input, "visionArea", Vision(guard, new Vector3(0f, 2.5f, 0f), new Vector3(45f, 5f, 45f)));
                Alert(guard, input);
            });
        }

        // The spawner trap holds its guard as a child; the guard's sizes are in its own scale (0.2, as CharacterMovement sets).
        static void Spawner<T>(TrapData data, string name, float delay, Action<GameObject, T> more) where T : BaseNPCInput {
            Traps.Root<GuardSpawner>(data, Layers.Trap, new Vector3(0.8f, 1f, 0.8f), true, (go, spawner) => {
                GameObject guard = Build.Object(name, go.transform);
                guard.tag = Tags.NPC;
                guard.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
                guard.AddComponent<PhotonView>();
                Rigidbody body = guard.AddComponent<Rigidbody>();
                body.isKinematic = true;
                body.useGravity = false;
                GameObject collision = Build.Object("Collision", guard.transform, new Vector3(0f, 2f, 0f));
                Build.Layer(collision, Layers.Player);
                Build.Box(collision, new Vector3(3f, 4f, 3f));
                GameObject touch = Build.Object("KillTouch", guard.transform, new Vector3(0f, 2f, 0f));
                touch.SetActive(false); // NPCKillTouchManager switches it on when the guard is first put on its tile
                Build.Box(touch, new Vector3(4f, 4f, 4f), true);
                Build.Add<KillTouch>(touch, "allowTrigger", true, "killNPCs", false);
                Build.Add<CharacterMovement>(guard, "colliisonObject", collision, "moveTime", 0.4f);
                Build.Add<CharacterFloorCheck>(guard, "floorHelper", Build.Object("FloorHelper", guard.transform, new Vector3(0f, 2.5f, 0f)).transform);
                Build.Add<NPCKillTouchManager>(guard, "killTouch", touch.GetComponent<KillTouch>());
                guard.AddComponent<NetPlayer>();
                T input = Build.Add<T>(guard, "delayTime", delay);
                input.enabled = false;
                if (more != null) more(guard, input);
                Build.Set(spawner, "guard", guard.GetComponent<CharacterMovement>());
                Build.Set(spawner, "input", input);
            });
            Traps.Ghost(data, c => c.AddComponent<FloorAreaCheck>());
        }

        static VisionArea Vision(GameObject guard, Vector3 center, Vector3 size) {
            GameObject vision = Build.Object("Vision", guard.transform);
            Build.Box(vision, size, true).center = center;
            return Build.Add<VisionArea>(vision, "lineOfSightTransform", guard.transform);
        }

        static void Alert(GameObject guard, BaseNPCInput input) {
            GameObject sounds = Build.Object("ChargeSounds", guard.transform);
            sounds.AddComponent<AudioSource>();
            Build.Set(input, "exclamationParticle", Build.Object("Exclamation", guard.transform).AddComponent<ParticleSystem>());
            Build.Set(input, "chargeSounds", sounds.AddComponent<AudioSourceController>());
        }
    }
}
