/*
 * Hold-to-give-up meter: each call to AddGiveupProgress adds one frame's time, the meter drains
 * once calls stop, and crossing timeToGiveup raises a projectile-hit event on the character.
 * Character state callbacks decide whether giving up is allowed, and OnGiveUpValueChanged
 * listeners receive the fill as a fraction from 0 to 1.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
    public class PlayerGiveup : MonoBehaviour, ICharacterStateHandler
    {
        private bool canKill;

        private float giveupProgress;
        private float lastProgressTime;
        [SerializeField]
        private float timeToGiveup = 0.5f;
        [SerializeField]
        private float decayRate = 2f;
        [SerializeField]
        private float timeUntilDecay = 0.1f;

        public System.Action<float> OnGiveUpValueChanged;

        public void AddGiveupProgress()
        {
            if (!canKill)
            {
                return;
            }

            lastProgressTime = Time.time;

            float oldGiveUpProgress = giveupProgress;
            giveupProgress += Time.deltaTime;

            // Fires only on the crossing, so a full meter must drain below the threshold before it
            // can trigger again.
            if (giveupProgress >= timeToGiveup && oldGiveUpProgress < timeToGiveup)
            {
                Giveup();
            }

            giveupProgress = Mathf.Min(timeToGiveup, giveupProgress);
            SendProgressEvent();
        }

        public void Update()
        {
            if (giveupProgress > 0)
            {
                // Drains only after timeUntilDecay passes with no input; with the defaults a full
                // 0.5 meter empties in 0.25 seconds at rate 2.
                if (Time.time - lastProgressTime > timeUntilDecay)
                {
                    giveupProgress -= Time.deltaTime * decayRate;
                    giveupProgress = Mathf.Max(0, giveupProgress);
                    SendProgressEvent();
                }
            }
        }

        private void SendProgressEvent()
        {
            // A fill of 0.25 out of 0.5 reports 0.5.
            float value = giveupProgress / timeToGiveup;
            if (OnGiveUpValueChanged != null)
            {
                OnGiveUpValueChanged(value);
            }
        }

        private void Giveup()
        {
            ExecuteEvents.Execute<ICharacterStateHandler>(gameObject, null,
            (x, y) => x.OnProjectileHit());

            // Blocks further give-ups until OnGameStart or OnSetInvincible(false) allows them
            // again.
            canKill = false;
        }

        public void OnSetInvincible(bool invincible)
        {
            canKill = !invincible;
        }

        public void OnRespawn()
        {
        }

        public void OnGameStart()
        {
            canKill = true;
        }

        public void OnGameEnd()
        {
            canKill = false;
        }

        public void OnLocalPlayerProjectileHit(bool blockable) { }

        public void OnProjectileHit() { }

        public void OnLocalPlayerFall() { }

        public void OnRemotePlayerFall() { }

        public void OnKill()
        {
            canKill = false;
        }

        public void OnReachedGoal(GoalTrigger trigger)
        {
            canKill = false;
        }
    }
}
