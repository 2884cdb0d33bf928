/*
 * Sets up a round restart: it removes all traps, respawns every player at network start positions,
 * and then tells each trap-tagged object to reset. The players respawned in one restart share a
 * list of used positions, so GetSpawnPoint keeps them at least 0.75 units apart while any free
 * start remains. Each respawn is sent as a CharacterRespawnAction whose rotation faces the middle
 * of the level boundaries.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;

namespace com.lordelix.TIAD {
    public static class GameScripts {
        //This method would allow us to restart a round without going back to the game lobby. Could possibly be expanded
        //to allow for changes in game state without losing a network connection (if we ever find a way to restart the
        //game without having to load a new level from the menu, that would be really neat!
        public static void RestartGame(LevelGeneration.LevelBoundaries boundaries) {
            TrapRemovalManager.Instance.RemoveAllTraps();

            // This list is shared across all players in the restart, so each spawn sees every
            // earlier one.
            List<Vector3> spawnedPositions = new List<Vector3>();

            foreach (GameObject player in PlayerHelper.GetPlayers()) {
                RespawnSinglePlayer(player, boundaries, spawnedPositions);
            }

            foreach (GameObject trap in GameObject.FindGameObjectsWithTag(Tags.Trap)) {
                ExecuteEvents.Execute<ITrapEventHandler>(trap, null, (x, y) => x.OnResetTrap());
            }
        }

        public static void RespawnPlayer(GameObject player, LevelGeneration.LevelBoundaries boundaries) {
            // A single respawn starts with an empty list, so any start position is acceptable.
            RespawnSinglePlayer(player, boundaries, new List<Vector3>());
        }

        private static void RespawnSinglePlayer(GameObject player, LevelGeneration.LevelBoundaries boundaries, List<Vector3> previousSpawnPositions) {
            Transform spawnpoint = GetSpawnPoint(previousSpawnPositions);
            // Without any start position, the player spawns at the origin with the identity
            // rotation.
            Vector3 spawnLoc = (spawnpoint != null ? spawnpoint.position : new Vector3(0, 0, 0));
            previousSpawnPositions.Add(spawnLoc);
            Quaternion rotation = (spawnpoint != null ? GetRotationForSpawnPoint(spawnpoint, boundaries) : Quaternion.identity);
            Actions.SendAction(new CharacterRespawnAction(player, spawnLoc, rotation));
        }

        private static List<Transform> GetStartPositions() {
            NetworkStartPosition[] positions = Object.FindObjectsOfType<NetworkStartPosition>();
            List<Transform> starts = new List<Transform>();

            foreach (NetworkStartPosition position in positions) {
                starts.Add(position.transform);
            }

            return starts;
        }

        private static Transform GetSpawnPoint(List<Vector3> previousPositions) {
            List<Transform> startPositions = GetStartPositions();
            // The search starts at a random index and wraps around the list once. For example,
            // with four starts and index 2, it checks 2, 3, 0 and 1.
            int count = UnityEngine.Random.Range(0, startPositions.Count);

            for (int i = 0; i < startPositions.Count; i++) {
                Transform startPosition = startPositions[count];
                bool startPositionValid = true;

                foreach (Vector3 previousPosition in previousPositions) {
                    float dist = Vector3.Distance(startPosition.position, previousPosition);
                    if (dist < 0.75f) {
                        startPositionValid = false;
                        break;
                    }
                }

                if (startPositionValid) {
                    return startPosition;
                } else {
                    count++;
                    count %= startPositions.Count;
                }
            }

            // When every start is within 0.75 units of a used position, a random one is returned
            // anyway. An empty list skips the loop and returns null.
            if (startPositions.Count == 0) {
                return null;
            } else {
                return startPositions[UnityEngine.Random.Range(0, startPositions.Count)];
            }
        }

        private static Quaternion GetRotationForSpawnPoint(Transform spawnPoint, LevelGeneration.LevelBoundaries boundaries) {
            // The middle is taken as half of maxX and maxY, with the boundary's Y mapped onto
            // world Z.
            Vector3 middle = new Vector3(boundaries.maxX * 0.5f, 0, boundaries.maxY * 0.5f);
            Vector3 dir = middle - spawnPoint.position;
            float angle = 0;

            // The facing snaps to one of four 90-degree headings along the dominant axis, and ties
            // go to the Z axis. For example, a spawn at (2,0,10) with the middle at (10,0,10)
            // gives dir (8,0,0) and an angle of 90.
            if (Mathf.Abs(dir.x) > Mathf.Abs(dir.z)) {
                if (dir.x < 0) {
                    angle = 270;
                } else {
                    angle = 90;
                }
            } else {
                if (dir.z < 0) {
                    angle = 180;
                } else {
                    angle = 0;
                }
            }

            return Quaternion.Euler(new Vector3(0, angle, 0));
        }
    }
}
