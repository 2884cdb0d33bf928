/*
 * Counts down a bomb with a visible timer: the server picks a random fuse of 5 to 15 s at Start
 * and streams it to others, and game start triggers the bomb. Each frame Update advances the
 * timer, detonates on the server on the frame the timer passes the fuse, and drives the countdown
 * text, alternating lights and a rising tick pitch.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
    /*
        BombTrap
            This derives from the base class BaseBombTrap
            This trap is a time dependent bomb with a visible timer and tick mechanic

    */
    public class BombTrap : BaseBombTrap
    {
        [SerializeField]
        private Text bombTextTimer;

        [SerializeField]
        private Image flashImage1;

        [SerializeField]
        private Image flashImage2;

        [SerializeField]
        private AudioSource tickSound;

        /// <summary>
        /// The number appears only while whole seconds left are below this value.
        /// </summary>
        [SerializeField]
        private int startShowingCountdownAt = 5;

        [SerializeField]
        private GameObject canvasObject;

        private float timer;

        /// <summary>
        /// Holds 1 s until the server's random fuse arrives by serialization.
        /// </summary>
        private float fuseTime = 1.0f;


        protected override void SetTrapTempVisible(bool visible)
        {
            base.SetTrapTempVisible(visible);
            // The countdown canvas is hidden and shown along with the renderers.
            canvasObject.SetActive(visible);
        }

        public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            base.OnPhotonSerializeView(stream, info);
            if (stream.isWriting)
            {
                // Appended after the base fields, matching the order of the read branch.
                stream.SendNext(fuseTime);
            }
            else
            {
                fuseTime = (float)stream.ReceiveNext();
            }
        }

        protected override void Start()
        {
            base.Start();
            if (this.isServer())
            {
                fuseTime = UnityEngine.Random.Range(5.0f, 15.0f);
            }
        }
        public override void OnTrapGameStart()
        {
            Trigger();
        }

        public override void Trigger()
        {
            base.Trigger();
            timer = 0.0f;
        }

        public override void OnResetTrap()
        {
            base.OnResetTrap();
            timer = 0;
            bombTextTimer.text = string.Empty;
        }

        protected override void OnTrapPlaced()
        {
            base.OnTrapPlaced();
            float angle = TrapRotation.eulerAngles.y;
            // Yaw between 70 and 210 degrees flips the model 180 degrees about z.
            if (angle > 70.0 && angle < 210.0)
            {
                bombModel.Rotate(0.0f, 0.0f, 180.0f);
            }
        }

        protected void Update()
        {
            if (triggered)
            {
                var oldTimer = timer;
                var oldNumberCountdown = (Mathf.CeilToInt(fuseTime - timer));

                timer += Time.deltaTime;

                // Requiring oldTimer at or below the fuse and timer above it fires detonation only
                // on the crossing frame.
                if (this.isServer() && !GameController.Instance.IsReplayState() && timer > fuseTime && oldTimer <= fuseTime && !detonated && !explosionQueued)
                {
                    Detonate();
                }

                // With fuseTime 7.3: at timer 3.0, ceil(4.3) = 5, which is not below 5, so no
                // text; at 3.5, ceil(3.8) = 4 shows "04". A result of 0 shows "XXX".
                var numberCountdown = (Mathf.CeilToInt(fuseTime - timer));

                if (numberCountdown == 0)
                {
                    bombTextTimer.text = "XXX";
                }
                else if (numberCountdown < this.startShowingCountdownAt)
                {
                    bombTextTimer.text = numberCountdown.ToString("00");
                }
                else
                {
                    bombTextTimer.text = string.Empty;
                }

                // Swaps the two light colours each time timer×3 crosses an integer, three times a
                // second.
                if ((int)(timer * 3.0f) != (int)(oldTimer * 3.0f))
                {
                    FlipLights();
                }

                if (tickSound != null && numberCountdown != oldNumberCountdown && timer > oldTimer)
                {
                    // With fuseTime 7.3 and timer 4.31, the count changes and tickNum = 7 - 4 + 1
                    // = 4, below 6, so the pitch is 1 + 0.05 × 1 = 1.05 and rises by 0.05 each
                    // second.
                    int tickNum = ((int)(this.fuseTime) - (int)(this.timer)) + 1;
                    float tickPitch = 1.0f;
                    if (tickNum < this.startShowingCountdownAt + 1)
                    {
                        int tickNumDif = this.startShowingCountdownAt - tickNum;
                        tickPitch += 0.05f * tickNumDif;
                        tickSound.PlayWithPitch(tickPitch);
                    }
                }
            }
        }
        
        private void FlipLights()
        {
            Color tempCol = flashImage1.color;
            flashImage1.color = flashImage2.color;
            flashImage2.color = tempCol;
        }
    }
}
