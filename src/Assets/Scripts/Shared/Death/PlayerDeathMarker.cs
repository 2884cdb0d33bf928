/*
 * Keeps a floating marker where the local player last died and shows or hides it on request. Only
 * the instance with game authority keeps this component; it creates a hidden marker from the
 * prefab, moves it to a grid-snapped spot on each kill, and pops it in or shrinks it away in
 * ShowDeathMarkers. While shown, Update bobs and spins it around the recorded spot, and hasDied
 * decides whether there is anything to show.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using com.lordelix.TIAD;

namespace com.lordelix.TIAD
{
    public class PlayerDeathMarker : Photon.PunBehaviour, ICharacterStateHandler, ICharacterShowDeathMarkers
    {
        [SerializeField]
        private GameObject deathMarkerPrefab;
        private DeathMarkerCustomise deathMarkerColourCustomise;
        private CharacterCustomise characterCustomise;

        /// <summary>
        /// Fetched from the marker lazily, so deathMarker must exist first.
        /// </summary>
        private DeathMarkerCustomise DeathMarkerColourCustomise
        {
            get
            {
                if (deathMarkerColourCustomise == null)
                {
                    deathMarkerColourCustomise = deathMarker.GetComponent<DeathMarkerCustomise>();
                }
                return deathMarkerColourCustomise;
            }
        }

        private CharacterCustomise CharacterCustomise
        {
            get
            {
                if (characterCustomise == null)
                {
                    characterCustomise = GetComponent<CharacterCustomise>();
                }
                return characterCustomise;
            }
        }

        private GameObject deathMarker;
        private Transform deathMarkerTransform;

        private Vector3 currentPos;

        private bool hasDied = false;
        private bool isShowing = false;

        public void OnGameEnd() { }

        public void OnGameStart()
        {
            // During a replay the recorded death is kept.
            if (!GameController.Instance.IsReplayState())
            {
                hasDied = false;
            }
        }

        public void OnKill()
        {
            // Creates the marker if none exists yet, such as a kill arriving before Start ran.
            if (deathMarker == null)
            {
                CreateDeathMarker();
            }

            hasDied = true;

            Vector3 newPos = transform.position;
            newPos = SnapToGrid(newPos);
            // currentPos is the base point Update bobs around.
            currentPos = deathMarker.transform.position = newPos;
        }

        public void OnLocalPlayerFall() { }

        public void OnLocalPlayerProjectileHit(bool blockable) { }

        public void OnProjectileHit() { }

        public void OnReachedGoal(GoalTrigger trigger)
        {
            hasDied = false;
        }

        public void OnRemotePlayerFall() { }

        public void OnRespawn() { }

        public void OnSetInvincible(bool invincible) { }

        private void CreateDeathMarker()
        {
            deathMarker = Instantiate(deathMarkerPrefab);
            deathMarker.SetActive(false);
            deathMarkerTransform = deathMarker.transform;
        }

        void Start()
        {
            if (this.HasGameAuthority())
            {
                CreateDeathMarker();
            }
            else
            {
                // Copies without game authority drop this component, so no marker is made for
                // them.
                Destroy(this);
                return;
            }
        }

        /// <summary>
        /// Rounds x and z to the nearest whole unit and pins height at 1.5: (2.6, 0.3, -1.4)
        /// becomes (3, 1.5, -1).
        /// </summary>
        Vector3 SnapToGrid(Vector3 pos)
        {
            pos.x = Mathf.Round(pos.x);
            pos.y = 1.5f;
            pos.z = Mathf.Round(pos.z);
            return pos;
        }

        public void ShowDeathMarkers(bool enabled)
        {
            // A hide request, or a show request with no recorded death, runs the hide path.
            if (hasDied && enabled)
            {
                isShowing = true;
                // Stops a running shrink so its OnComplete cannot deactivate the marker right
                // after it is shown.
                deathMarkerTransform.DOKill();
                deathMarkerTransform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
                deathMarker.gameObject.SetActive(true);
                if (GameController.IsLocalMultiplayer)
                {
                    // In local multiplayer the marker takes the accessory colour matched to this
                    // player's body colour.
                    DeathMarkerColourCustomise.CustomiseColour(CustomisationOptions.Values.GetAccessoryColour(CharacterCustomise.BodyColor));
                }
            }
            else
            {
                // Shrinks to nothing over one second, then deactivates.
                deathMarkerTransform.DOScale(0, 1f).SetEase(Ease.InBack)
                    .OnComplete(() =>
                    {
                        deathMarker.gameObject.SetActive(false);
                    });

                isShowing = false;
            }
        }

        void Update()
        {
            if (isShowing)
            {
                Vector3 updatedPos = currentPos;

                // Bobs 0.125 units above and below the recorded point, one cycle about every 4.2
                // seconds, while turning 30 degrees per second.
                updatedPos.y += (Mathf.Sin(Time.time * 1.5f)) * 0.125f;

                deathMarkerTransform.position = updatedPos;
                deathMarkerTransform.Rotate(0, Time.deltaTime * 30, 0);
            }
        }

        public void ResetDeathMarkers()
        {
            hasDied = false;
        }
    }
}
