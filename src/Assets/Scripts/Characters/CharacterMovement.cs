/*
 * Moves a player character one grid cell at a time and keeps it in step across Photon clients. A
 * local request is turned into a target cell and facing, broadcast with an RPC, and run on every
 * client. MoveTo hands the hop to Actions.SendAction, and TweenMovementToPosition builds the
 * DOTween arc for it. Moves that arrive while a hop or jump is running are buffered in
 * netMoveQueue and replayed from OnMovementComplete; one local input can wait in queuedInput.
 * Kill, respawn, grab, squash, freeze, dismember and goal events reset shared flags such as
 * isMoving, jumpCounter, dead and deathImpending. Slow, speed and freeze timers count down only
 * where HasGameAuthority() holds, and OnPhotonSerializeView streams the slow and speed timers with
 * the spawn data.
 */
using com.lordelix.TIAD;
using com.lordelix.TIAD.statistics;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
    public class CharacterMovement : Photon.PunBehaviour, ICharacterMoveHandler, ICharacterStateHandler, ICharacterStanceHandler, ICharacterRespawnHandler, ICharacterGrabHandler, ICharacterSquashHandler, ICharacterDismemberHandler, ICharacterFreezeHandler, ICharacterForceSpectatorMode, IPunObservable
    {
        /// <summary>
        /// A target cell and euler facing from RpcMove that arrived while another hop or jump was
        /// running; OnMovementComplete dequeues these in arrival order on clients without game
        /// authority.
        /// </summary>
        private struct QueuedMovement
        {
            public Vector3 pos;
            public Vector3 rot;
        }

        /// <summary>
        /// Marks that no position has been set or received yet. Start parks the transform here, and
        /// OnPhotonSerializeView snaps the transform to the first streamed position while
        /// currentPosition still equals it.
        /// </summary>
        private static Vector3 unSetPosition = new Vector3(1000, 1000, 1000);

        private bool isMoving = false;

        private Rigidbody localRigidbody = null;

        private Transform localTransform = null;

        /// <summary>
        /// When true, a request made after the current hop passes its halfMoved callback is kept in
        /// queuedInput and run on landing instead of being dropped.
        /// </summary>
        [SerializeField]
        private bool queueInputs = false;

        [SerializeField]
        private GameObject colliisonObject = null;

        private Sequence moveSequence = null;
        /// <summary>
        /// Holds at most one buffered local direction; a later request overwrites it, and jumps,
        /// grabs, freezes, respawns and goals clear it.
        /// </summary>
        private CharacterMoveDirection? queuedInput = null;
        private bool ducking = false;
        /// <summary>
        /// Every target cell, midpoint base and release point is forced to this y, so hops start
        /// and land at the same height.
        /// </summary>
        private float standingHeight = 0.5f;
        private Vector3 startingScale = new Vector3(0.2f, 0.2f, 0.2f);
        [SerializeField]
        private float moveTime = 0.25f;
        [SerializeField]
        private float jumpHeight = 0.5f;
        /// <summary>
        /// Written by the server on landing and on respawn, and streamed to the other clients by
        /// OnPhotonSerializeView.
        /// </summary>
        private Vector3 currentPosition = unSetPosition;
        /// <summary>
        /// Set as soon as a fall or level-generation kill RPC is sent, before OnKill sets dead. It
        /// blocks further input and repeat kills, and it makes OnMovementComplete push the body
        /// instead of continuing.
        /// </summary>
        private bool deathImpending = false;
        private bool grounded = false;

        private CharacterMoveDirection previousDirection = CharacterMoveDirection.Forward;

        bool dead = false;
        bool crushed = false;
        bool isRespawning = false;
        bool hasSpawned = false;
        bool invincible = false;

        /// <summary>
        /// Seconds of freeze left; any positive value blocks RequestMove.
        /// </summary>
        float frozenTimer = 0;

        private Collider playerCollider = null;

        /// <summary>
        /// Set by a sequence callback at 65% of a hop or 60% of a jump; RequestMove queues input
        /// only after this point.
        /// </summary>
        private bool halfMoved = false;
        /// <summary>
        /// RpcJumpTo increments this and OnJumpComplete decrements it; while it is above zero,
        /// OnMovementComplete returns early and new moves are queued.
        /// </summary>
        private int jumpCounter = 0;
        private bool isGrabbed = false;

        /// <summary>
        /// Seconds of slow left; Update parks it at -10 once it runs out.
        /// </summary>
        private float slowedTimer = 0;
        private float speedTimer = 0;
        private bool isShielded = false;

        public Action OnKilledAction = null;
        public Action OnRespawnAction = null;

        Queue<QueuedMovement> netMoveQueue = new Queue<QueuedMovement>();

        /// <summary>
        /// The last respawn pose; Update and ForceRespawnCoroutine pin the body here during the
        /// Build state.
        /// </summary>
        Vector3 spawnPosition = Vector3.zero;
        Quaternion spawnRotation = Quaternion.identity;

        /// <summary>
        /// Allows one dismember RPC per life; OnRespawn clears it.
        /// </summary>
        private bool hasDismembered = false;

        /// <summary>
        /// Caches the Rigidbody on first use; MoveTo reads the backing field directly only after
        /// this getter has filled it.
        /// </summary>
        private Rigidbody LocalRigidbody
        {
            get
            {
                if (localRigidbody == null)
                {
                    localRigidbody = GetComponent<Rigidbody>();
                }
                return localRigidbody;
            }
        }

        private Transform LocalTransform
        {
            get
            {
                if (localTransform == null)
                {
                    localTransform = GetComponent<Transform>();
                }
                return localTransform;
            }
        }

        /// <summary>
        /// Reads the Collider from the serialized collision object on each call.
        /// </summary>
        public Collider GetCollider()
        {
            return colliisonObject.GetComponent<Collider>();
        }

        public bool IsFrozen
        {
            get
            {
                return frozenTimer > 0;
            }
        }

        public bool IsInvincible
        {
            get
            {
                return invincible;
            }
        }

        private bool IsJumping
        {
            get
            {
                return jumpCounter > 0;
            }
        }

        public bool IsGrabbed
        {
            get
            {
                return isGrabbed;
            }
        }

        public bool Dead
        {
            get
            {
                return dead;
            }
        }

        public bool Spawned
        {
            get
            {
                return hasSpawned;
            }
        }

        /// <summary>
        /// False for dead characters and for invincible ones, such as those that have reached the
        /// goal.
        /// </summary>
        public bool CanSpectate
        {
            get
            {
                return !dead && !invincible;
            }
        }

        /// <summary>
        /// Slow effects are signalled when the timer crosses zero, or when a running slow is
        /// extended by more than 0.5 s. For example, going from 1.0 to 3.0 gives a difference of
        /// 2.0 and replays SetSlowFX(true). Per-frame decrements give a negative difference and
        /// send nothing. The second argument is true only while the character is alive and not
        /// inside a respawn.
        /// </summary>
        public float SlowedTimer
        {
            get
            {
                return slowedTimer;
            }
            set
            {
                var prevSlow = slowedTimer;
                var wasSlowed = slowedTimer > 0;
                slowedTimer = value;
                var isNowSlowed = slowedTimer > 0;
                var slowDif = slowedTimer - prevSlow;
                if (wasSlowed != isNowSlowed)
                {
                    ExecuteEvents.Execute<ICharacterSlowHandler>(gameObject, null, (x, y) => x.SetSlowFX(isNowSlowed, !dead && !isRespawning));
                }
                else if (slowDif > 0.5f && isNowSlowed)
                {
                    ExecuteEvents.Execute<ICharacterSlowHandler>(gameObject, null, (x, y) => x.SetSlowFX(true, !dead && !isRespawning));
                }
            }
        }

        public bool IsSlowed
        {
            get
            {
                return slowedTimer > 0;
            }
        }

        /// <summary>
        /// Works the same way as SlowedTimer: speed effects fire when the timer crosses zero, or
        /// when a running boost grows by more than 0.5 s.
        /// </summary>
        public float SpeedTimer
        {
            get
            {
                return speedTimer;
            }
            set
            {
                var prevSpeed = speedTimer;
                var wasFast = speedTimer > 0;
                speedTimer = value;
                var isNowFast = speedTimer > 0;
                var speedDif = speedTimer - prevSpeed;
                if (wasFast != isNowFast)
                {
                    ExecuteEvents.Execute<ICharacterFastHandler>(gameObject, null, (x, y) => x.SetFastFX(isNowFast, !dead && !isRespawning));
                }
                else if (speedDif > 0.5f && isNowFast)
                {
                    ExecuteEvents.Execute<ICharacterFastHandler>(gameObject, null, (x, y) => x.SetFastFX(true, !dead && !isRespawning));
                }
            }
        }

        public bool IsFast
        {
            get
            {
                return speedTimer > 0;
            }
        }

        /// <summary>
        /// Acts only on a change. Outside replay it records a CharacterShieldAction, then notifies
        /// the shield handlers; remote values from OnPhotonSerializeView also pass through here.
        /// </summary>
        public bool IsShielded
        {
            get
            {
                return isShielded;
            }
            set
            {
                if (isShielded != value)
                {
                    isShielded = value;
                    if (!GameController.Instance.IsReplayState())
                    {
                        Actions.SendAction(new CharacterShieldAction(this, value));
                    }
                    ExecuteEvents.Execute<ICharacterShieldedHandler>(gameObject, null, (x, y) => x.SetShielded(isShielded, !dead && !isRespawning));
                }
            }
        }

        /// <summary>
        /// Until a streamed position or a respawn arrives, the body sits at the unSetPosition
        /// sentinel.
        /// </summary>
        void Start()
        {
            LocalTransform.position = currentPosition;
            playerCollider = transform.Find("Collision").GetComponent<Collider>();
        }

        /// <summary>
        /// Timers advance only after the first spawn and only where HasGameAuthority() holds; other
        /// clients get the slow and speed values from the stream.
        /// </summary>
        void Update()
        {
            if (!hasSpawned)
            {
                return;
            }

            if (this.HasGameAuthority())
            {
                if (IsFrozen)
                {
                    // The unfreeze RPC is sent once, on the frame the timer drops below 0.25, so
                    // the animation starts just before input returns. For example, 0.26 minus 0.02
                    // gives 0.24, which sends it; on the next frame the previous value is already
                    // below 0.25, so it is not repeated.
                    var prevTimer = frozenTimer;
                    frozenTimer -= Time.deltaTime;
                    if (frozenTimer < 0.25f && prevTimer >= 0.25f)
                    {
                        photonView.RPC("RpcUnfreezeAnimation", PhotonTargets.All);
                    }
                }

                if (IsSlowed)
                {
                    // Counting down through the setter lets the zero crossing switch the effect
                    // off. After that, parking at -10 is a no-op for the effects, because both the
                    // old and new values are non-positive and the difference is negative.
                    SlowedTimer -= Time.deltaTime;
                }
                else
                {
                    SlowedTimer = -10;
                }
                if (IsFast)
                {
                    SpeedTimer -= Time.deltaTime;
                }
                else
                {
                    SpeedTimer = -10;
                }
            }

            // The cheat is consumed on its first use and goes through the same path as a
            // projectile hit.
            if (!dead && Cheats.IsCheatEnabled(Cheats.Type.KillPlayer))
            {
                Cheats.DisableCheat(Cheats.Type.KillPlayer);
                ExecuteEvents.Execute<ICharacterStateHandler>(gameObject, null, (x, y) => x.OnProjectileHit());
            }

            // Idle ticks go out only while the character is alive and not hopping, jumping or
            // held.
            if (!isMoving && !dead && !IsJumping && !isGrabbed)
            {
                ExecuteEvents.Execute<ICharacterMoveListenerHandler>(gameObject, null, (x, y) => x.IdleTick());
            }

            //fix for rigidbody not settling when level is regening by a vote
            if (GameController.Instance != null && GameController.Instance.GetActiveState() == GameController.GameState.Build)
            {
                transform.position = currentPosition = spawnPosition;
                transform.rotation = spawnRotation;
                transform.localScale = startingScale;
            }
        }

        [PunRPC]
        protected void RpcUnfreezeAnimation()
        {
            ExecuteEvents.Execute<ICharacterFreezeHandler>(gameObject, null, (x, y) => x.CharacterUnfreezeAnimation());
        }

        /// <summary>
        /// Repeats the last direction, which GetEndPosForMove records and OnRespawn resets from the
        /// current facing.
        /// </summary>
        public void RequestMove()
        {
            RequestMove(previousDirection);
        }

        /// <summary>
        /// Input is ignored while grabbed, dead, dying or frozen. An idle character moves at once;
        /// a busy one may store the direction. While jumping, MovementRequestFailed is signalled
        /// even if the direction was queued.
        /// </summary>
        public void RequestMove(CharacterMoveDirection direction)
        {
            if (isGrabbed)
            {
                return;
            }

            if (dead || deathImpending)
            {
                return;
            }

            if (IsFrozen)
            {
                return;
            }

            if (!isMoving && !IsJumping)
            {
                DoMoveInDirection(direction);
            }
            else if (queueInputs && halfMoved && !Config.User.Misc.HoldToMove)
            {
                queuedInput = direction;
            }

            if(IsJumping)
            {
                ExecuteEvents.Execute<ICharacterMoveListenerHandler>(gameObject, null, (x, y) => x.MovementRequestFailed());
            }
        }

        /// <summary>
        /// The target comes from the current rigidbody position and is broadcast to all clients,
        /// including this one, so every client runs the same RpcMove.
        /// </summary>
        private void DoMoveInDirection(CharacterMoveDirection direction)
        {
            var endPos = GetEndPosForMove(direction);
            var endDir = GetEndDirForMove(direction);
            photonView.RPC("RpcMove", PhotonTargets.All, endPos, endDir);
        }

        /// <summary>
        /// Also records previousDirection as a side effect. For example, a rigidbody at (2.4, 0.7,
        /// 5.1) moving Forward gives (2.4, 0.7, 6.1), then y becomes 0.5, and snapping gives (2,
        /// 0.5, 6).
        /// </summary>
        private Vector3 GetEndPosForMove(CharacterMoveDirection direction)
        {
            previousDirection = direction;
            var endPos = LocalRigidbody.position;
            switch (direction)
            {
                case CharacterMoveDirection.Forward:
                    endPos += new Vector3(0, 0, 1);
                    break;
                case CharacterMoveDirection.Left:
                    endPos += new Vector3(-1, 0, 0);
                    break;
                case CharacterMoveDirection.Right:
                    endPos += new Vector3(1, 0, 0);
                    break;
                case CharacterMoveDirection.Backward:
                    endPos += new Vector3(0, 0, -1);
                    break;
            }
            endPos.y = standingHeight;
            endPos = SnapToGrid(endPos);
            return endPos;
        }

        /// <summary>
        /// Yaw in degrees for each direction (Forward 0, Right 90, Backward 180, Left 270), the
        /// same mapping GetDirectionFromRotation reads back.
        /// </summary>
        private Vector3 GetEndDirForMove(CharacterMoveDirection direction)
        {
            switch (direction)
            {
                case CharacterMoveDirection.Forward:
                    return new Vector3(0, 0, 0);
                case CharacterMoveDirection.Left:
                    return new Vector3(0, 270, 0);
                case CharacterMoveDirection.Right:
                    return new Vector3(0, 90, 0);
                case CharacterMoveDirection.Backward:
                    return new Vector3(0, 180, 0);
                default:
                    return Vector3.zero;
            }
        }

        /// <summary>
        /// Runs on every client. Dead characters drop the move, and a busy character buffers it so
        /// it is not lost mid-hop.
        /// </summary>
        [PunRPC]
        private void RpcMove(Vector3 endPosition, Vector3 rotation)
        {
            if (dead)
            {
                return;
            }

            if (isMoving || IsJumping)
            {
                netMoveQueue.Enqueue(new QueuedMovement { pos = endPosition, rot = rotation });
            }
            else
            {
                PerformMoveAction(endPosition, rotation);
            }
        }

        private void PerformMoveAction(Vector3 endPos, Vector3 direction)
        {
            MoveTo(endPos, jumpHeight, direction);
        }

        /// <summary>
        /// A wall raycast from the transform to the target over the move distance rejects blocked
        /// moves. Those return before isMoving is set, so the character stays idle.
        /// </summary>
        private void MoveTo(Vector3 targetPosition, float height, Vector3 direction)
        {
            halfMoved = false;

            int wallMask = 1 << LayerMask.NameToLayer(Layers.Wall);
            RaycastHit hit = new RaycastHit();
            var dif = targetPosition - LocalRigidbody.position;
            if (Physics.Raycast(new Ray(transform.position, dif), out hit, dif.magnitude, wallMask)) {
                ExecuteEvents.Execute<ICharacterMoveListenerHandler>(gameObject, null, (x, y) => x.MovementRequestFailed());
                return;
            }

            // With moveTime 0.25, a slowed hop takes 0.45 s and a fast one takes 0.1625 s; slow
            // wins if both timers are running.
            var finalMoveTime = moveTime;
            if (IsSlowed)
            {
                finalMoveTime *= 1.8f;
            }
            else if (IsFast)
            {
                finalMoveTime *= 0.65f;
            }
            // Clients without authority speed up hops as moves pile up. The multiplier is 0.9
            // minus 0.3 per queued move, floored at 0.1: 0.9 with none queued, 0.6 with one, 0.3
            // with two, and 0.1 from three on.
            if (!this.HasGameAuthority())
            {
                var multsies = 0.9f;
                multsies -= 0.3f * netMoveQueue.Count;
                multsies = Mathf.Max(multsies, 0.1f);
                finalMoveTime *= multsies;
            }

            isMoving = true;
            // The apex sits halfway across the horizontal move and height above standingHeight.
            // For example, going from (2, 0.5, 6) to (3, 0.5, 6) with height 0.5 puts the apex at
            // (2.5, 1.0, 6).
            Vector3 midPoint = new Vector3(dif.x * 0.5f, height, dif.z * 0.5f);
            Vector3 localRigidbodyPos = localRigidbody.position;
            localRigidbodyPos.y = standingHeight;

            Vector3 posMidPoint = localRigidbodyPos + midPoint;

            // isMoving stays true from here until OnMovementComplete runs at the end of the tween.
            Actions.SendAction(new CharacterMovementAction(this, posMidPoint, targetPosition, direction, finalMoveTime));
        }

        /// <summary>
        /// The body rises to the midpoint with ease-in and lands with ease-out. Scale Y halves over
        /// the first 20%, and the restore starts at 50% and lasts 80%, so the sequence lasts 1.3 ×
        /// time. For example, with time 0.25 the body lands at 0.25 s, halfMoved is set at 0.1625
        /// s, and OnMovementComplete fires at 0.325 s.
        /// </summary>
        public void TweenMovementToPosition(Vector3 finalPosition, Vector3 midPosition, Vector3 direction, float time)
        {
            moveSequence = DOTween.Sequence();
            moveSequence.Append(LocalRigidbody.DOMove(midPosition, time * 0.5f).SetEase(Ease.InSine));
            moveSequence.Append(LocalRigidbody.DOMove(finalPosition, time * 0.5f).SetEase(Ease.OutSine));
            moveSequence.Insert(0, LocalTransform.DOScaleY(startingScale.y * 0.5f, time * 0.2f).SetEase(Ease.InSine));
            moveSequence.Insert(time * 0.5f, LocalTransform.DOScaleY(startingScale.y, time * 0.8f).SetEase(Ease.OutSine));
            moveSequence.Insert(0, LocalTransform.DORotate(direction, time).SetEase(Ease.InOutCubic));
            moveSequence.InsertCallback(time * 0.65f, SetHalfMoved);
            moveSequence.OnComplete(() => { OnMovementComplete(); });
            ExecuteEvents.Execute<ICharacterMoveListenerHandler>(gameObject, null, (x, y) => x.MovementStarted());
        }

        private void SetHalfMoved()
        {
            halfMoved = true;
        }

        /// <summary>
        /// Ignored before the first spawn; otherwise the jump is broadcast so every client runs the
        /// same arc.
        /// </summary>
        public void RequestJumpToPos(Vector3 position, float height, float time)
        {
            if (!hasSpawned)
            {
                return;
            }
            photonView.RPC("RpcJumpTo", PhotonTargets.All, position, height, time);
        }

        /// <summary>
        /// A jump overrides everything pending: it clears the queued input and network moves, snaps
        /// the target to the grid, and kills the current tween. Clients without authority play it
        /// 10% faster.
        /// </summary>
        [PunRPC]
        private void RpcJumpTo(Vector3 position, float height, float time)
        {
            if (!hasSpawned)
            {
                return;
            }

            if (!this.HasGameAuthority())
            {
                time *= 0.9f;
            }

            ExecuteEvents.Execute<ICharacterMoveListenerHandler>(gameObject, null, (x, y) => x.JumpingStarted());
            halfMoved = false;
            jumpCounter++;
            queuedInput = null;
            netMoveQueue.Clear();
            Vector3 endPos = SnapToGrid(position);
            var dif = endPos - LocalRigidbody.position;
            // Unlike a hop, the apex is raised by height above the current rigidbody y rather than
            // above standingHeight.
            Vector3 midPoint = LocalRigidbody.position + dif * 0.5f;
            midPoint.y += height;
            // StopMovement kills the previous sequence without running its OnComplete and resets
            // isMoving, so isMoving is set again afterwards.
            StopMovement();
            isMoving = true;
            moveSequence = DOTween.Sequence();
            moveSequence.Append(LocalRigidbody.DOMove(midPoint, time * 0.5f).SetEase(Ease.InQuad));
            moveSequence.Append(LocalRigidbody.DOMove(endPos, time * 0.5f).SetEase(Ease.OutQuad));
            moveSequence.Insert(0, LocalTransform.DOScaleY(startingScale.y * 0.5f, time * 0.2f).SetEase(Ease.InSine));
            moveSequence.Insert(time * 0.5f, LocalTransform.DOScaleY(startingScale.y, time * 0.8f).SetEase(Ease.OutSine));
            moveSequence.InsertCallback(time * 0.6f, SetHalfMoved);
            moveSequence.OnComplete(() => { OnJumpComplete(); });
        }

        /// <summary>
        /// Rounds x and z to whole cells and forces y to standingHeight. Mathf.Round sends an exact
        /// .5 to the even integer, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        private Vector3 SnapToGrid(Vector3 pos)
        {
            pos.x = Mathf.Round(pos.x);
            pos.y = standingHeight;
            pos.z = Mathf.Round(pos.z);
            return pos;
        }

        /// <summary>
        /// Only when the last running jump ends does OnMovementComplete go past its early return.
        /// </summary>
        private void OnJumpComplete()
        {
            jumpCounter--;
            OnMovementComplete();
        }

        /// <summary>
        /// Clients without authority snap to the landing position sent by the authority, but only
        /// when they have drifted more than 0.5 units.
        /// </summary>
        [PunRPC]
        private void RpcOnNetMovePos(Vector3 netMovePos)
        {
            if (!this.HasGameAuthority())
            {
                if(Vector3.Distance(netMovePos, LocalTransform.position) > 0.5f)
                {
                    LocalTransform.position = netMovePos;
                }
            }
        }

        /// <summary>
        /// After landing, the priority is: first the queued local input, then a pending duck, then
        /// the next buffered network move on clients without authority. A dead or dying character
        /// instead gets a random push.
        /// </summary>
        private void OnMovementComplete()
        {
            if (IsJumping)
            {
                return;
            }
            isMoving = false;
            grounded = true;

            ExecuteEvents.Execute<ICharacterMoveListenerHandler>(gameObject, null, (x, y) => x.MovementFinished());

            // Only the server updates the streamed position on landing.
            if (this.isServer())
            {
                currentPosition = LocalTransform.position;
            }
            if (!dead && !deathImpending)
            {
                if(this.HasGameAuthority() && !GameController.Instance.IsReplayState())
                {
                    // Sent only when the character is alive, by the instance with authority, and
                    // outside replay.
                    photonView.RPC("RpcOnNetMovePos", PhotonTargets.All, LocalTransform.position);
                }

                if (GameController.StatsRecordingEnabled)
                {
                    Statistics.GameStats.Misc.StepsTaken += 1;
                }

                if (queuedInput.HasValue && grounded)
                {
                    DoMoveInDirection(queuedInput.Value);
                    queuedInput = null;
                }
                else if (ducking)
                {
                    DoDuck(true);
                }
                else if (!this.HasGameAuthority() && grounded && netMoveQueue.Count > 0)
                {
                    QueuedMovement movement = netMoveQueue.Dequeue();
                    PerformMoveAction(movement.pos, movement.rot);
                }
            }
            else
            {
                // Each force component is random in [-1, 1], applied 2 units above the body so it
                // tumbles.
                Vector3 force = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
                Vector3 position = new Vector3(0, 2, 0);
                position = transform.position + position;
                ExecuteEvents.Execute<ICharacterPhysicsHandler>(gameObject, null, (x, y) => x.ApplyForce(force, position));
            }
        }

        /// <summary>
        /// Detaches the character from any grabbing hand and kills the sequence and every tween on
        /// the rigidbody and transform, including duck scaling, without completion callbacks. It
        /// clears isGrabbed and isMoving but leaves jumpCounter unchanged.
        /// </summary>
        private void StopMovement()
        {
            if (LocalTransform.parent != null)
            {
                LocalTransform.parent = null;
            }
            if (moveSequence != null && !moveSequence.IsComplete())
            {
                moveSequence.Kill(false);
                moveSequence = null;
            }
            isGrabbed = false;
            isMoving = false;
            DOTween.Kill(LocalRigidbody, false);
            DOTween.Kill(LocalTransform, false);
        }

        /// <summary>
        /// Runs once per life. Stats are counted only on the instance with authority. The layer
        /// change lets projectiles pass through the corpse, and the timers and shield are switched
        /// off through their setters so their effects end.
        /// </summary>
        public void OnKill()
        {
            if (dead)
            {
                return;
            }

            if (OnKilledAction != null) {
                OnKilledAction();
            }

            dead = true;

            if (this.HasGameAuthority() && GameController.StatsRecordingEnabled)
            {
                Statistics.GameStats.Misc.TotalDeaths += 1;
            }

            AllowProjectilesPassthrough(true);
            isGrabbed = false;
            SlowedTimer = 0;
            SpeedTimer = 0;
            IsShielded = false;

            StopMovement();

            LocalTransform.SetParent(null);
            // A body that was not crushed gets its full height back and becomes dynamic so it
            // falls. A crushed body stays flat and kinematic until OnGameEnd.
            if (!crushed)
            {
                Vector3 newScale = LocalTransform.localScale;
                newScale.y = startingScale.y;
                LocalTransform.localScale = newScale;
                LocalRigidbody.isKinematic = false;
            }
            LocalRigidbody.useGravity = true;
            ExecuteEvents.Execute<IPlayerStateChangeHandler>(GameController.Instance.gameObject, null, (x, y) => x.OnPlayerKilled(gameObject));
        }

        /// <summary>
        /// The replay is reset to recording on all clients unless a replay is currently playing.
        /// </summary>
        public void Respawn(Vector3 position, Quaternion rotation)
        {
            StopMovement();

            bool shouldKillReplay = ReplaySystem.Instance.CurrentState != ReplaySystem.State.Replaying;
            photonView.RPC("RpcRespawn", PhotonTargets.All, position, rotation, shouldKillReplay);
        }

        /// <summary>
        /// isRespawning is true for the duration, so the effect calls made by the timer and shield
        /// setters pass false for their second argument.
        /// </summary>
        [PunRPC]
        private void RpcRespawn(Vector3 position, Quaternion rotation, bool forceKillReplay)
        {
            isRespawning = true;

            if (forceKillReplay)
            {
                ReplaySystem.Instance.CurrentState = ReplaySystem.State.Recording;
            }

            StopMovement();
            
            hasSpawned = true;
            if (this.isServer())
            {
                currentPosition = position;
            }
            transform.position = position;
            transform.rotation = rotation;
            transform.localScale = startingScale;
            // Storing the spawn pose lets Update and the coroutine keep pinning the body here
            // during the Build state.
            currentPosition = spawnPosition = position;
            spawnRotation = rotation;

            LocalRigidbody.isKinematic = true;
            LocalRigidbody.useGravity = false;
            crushed = false;
            dead = false;
            deathImpending = false;
            SlowedTimer = 0;
            SpeedTimer = 0;
            IsShielded = false;
            ExecuteEvents.Execute<ICharacterStateHandler>(gameObject, null, (x, y) => x.OnRespawn());

            StartCoroutine(ForceRespawnCoroutine(position, rotation));

            isRespawning = false;
        }

        /// <summary>
        /// While the state is Build, re-pins the pose and live, kinematic flags every 0.5 s. The
        /// state is checked before the first wait, so outside Build it ends at once.
        /// </summary>
        IEnumerator ForceRespawnCoroutine(Vector3 position, Quaternion rotation)
        {
            while (GameController.Instance.GetActiveState() == GameController.GameState.Build)
            {
                yield return new WaitForSeconds(0.5f);

                if (this.isServer())
                {
                    currentPosition = position;
                }
                transform.position = position;
                transform.rotation = rotation;
                transform.localScale = startingScale;
                LocalRigidbody.isKinematic = true;
                LocalRigidbody.useGravity = false;

                crushed = false;
                dead = false;
                deathImpending = false;
            }
        }

        /// <summary>
        /// The instance with authority applies the duck immediately, and RpcDuck skips that
        /// instance so the duck is not applied twice.
        /// </summary>
        public void SetDucked(bool ducked)
        {
            photonView.RPC("RpcDuck", PhotonTargets.All, ducked);
            if (this.HasGameAuthority())
            {
                DoDuck(ducked);
            }
        }

        [PunRPC]
        private void RpcDuck(bool ducking)
        {
            if (!this.HasGameAuthority())
            {
                DoDuck(ducking);
            }
        }

        /// <summary>
        /// The duck flag is stored even mid-hop, but the 85% height squash plays only when the
        /// character is stationary; OnMovementComplete applies it after landing.
        /// </summary>
        private void DoDuck(bool ducking)
        {
            if (dead)
            {
                return;
            }
            this.ducking = ducking;
            if (!isMoving && !IsJumping)
            {
                LocalTransform.DOScaleY(ducking ? startingScale.y * 0.85f : startingScale.y, moveTime * 0.5f);
            }
        }

        public void OnGameStart()
        {
        }

        /// <summary>
        /// Crushed bodies were left kinematic by OnKill, so here they become dynamic.
        /// </summary>
        public void OnGameEnd()
        {
            if (crushed)
            {
                LocalRigidbody.isKinematic = false;
            }
        }

        /// <summary>
        /// Re-enables collision and projectile hits, clears per-life state and buffers, and takes
        /// the facing from the current rotation so the first RequestMove() goes that way.
        /// </summary>
        public void OnRespawn()
        {	
            isRespawning = true;
            colliisonObject.SetActive(true);

            if (OnRespawnAction != null) {
                OnRespawnAction();
            }

            AllowProjectilesPassthrough(false);
            isGrabbed = false;
            hasDismembered = false;

            queuedInput = null;
            netMoveQueue.Clear();
            hasSpawned = true;
            previousDirection = GetDirectionFromRotation();
            isRespawning = false;
        }

        /// <summary>
        /// Rounds the yaw to the nearest 90° and wraps it into [0, 360). For example, 265 gives
        /// 270, which is Left, and 350 gives 360 % 360 = 0, which is Forward. The Left range is
        /// tested first because 270 would otherwise match the Backward test.
        /// </summary>
        private CharacterMoveDirection GetDirectionFromRotation()
        {
            var eulerAngleRotationY = Mathf.Round(LocalTransform.rotation.eulerAngles.y / 90f) * 90f % 360f;
            if (eulerAngleRotationY >= 269 && eulerAngleRotationY <= 271)
            {
                return CharacterMoveDirection.Left;
            }
            else if (eulerAngleRotationY >= 179)
            {
                return CharacterMoveDirection.Backward;
            }
            else if (eulerAngleRotationY >= 89)
            {
                return CharacterMoveDirection.Right;
            }
            return CharacterMoveDirection.Forward;
        }

        /// <summary>
        /// Makes the character invincible so later hits, kills and repeat goals are ignored. It
        /// then clears buffered moves, counts the win on the instance with authority, and tells
        /// GameController.
        /// </summary>
        public void OnReachedGoal(GoalTrigger goal)
        {
            if (dead)
            {
                return;
            }

            if (invincible)
            {
                return;
            }

            ExecuteEvents.Execute<ICharacterStateHandler>(gameObject, null, (x, y) => x.OnSetInvincible(true));
            queuedInput = null;
            netMoveQueue.Clear();

            if (this.HasGameAuthority() && GameController.StatsRecordingEnabled)
            {
                Statistics.GameStats.Rounds.RoundsWon += 1;
            }

            SuccessTween();
            ExecuteEvents.Execute<IPlayerStateChangeHandler>(GameController.Instance.gameObject, null, (x, y) => x.OnPlayerFinished(gameObject, goal));
        }

        /// <summary>
        /// Turns collision off, then over 1 s thins x and z to zero while stretching y to five
        /// times, and rises 40 units over 2 s.
        /// </summary>
        void SuccessTween()
        {
            colliisonObject.SetActive(false);
            StopMovement();

            LocalTransform.DOScale(new Vector3(0, startingScale.y * 5f, 0), 1f).SetEase(Ease.InSine);
            LocalTransform.DOMoveY(40, 2f).SetRelative().SetEase(Ease.InSine);
        }

        /// <summary>
        /// Every client receives this, but only the instance with authority sends RpcKill, with its
        /// own position.
        /// </summary>
        public void OnProjectileHit()
        {
            if (invincible || dead)
            {
                return;
            }

            if (GameController.Instance.IsReplayState())
            {
                return;
            }

            if (this.HasGameAuthority())
            {
                photonView.RPC("RpcKill", PhotonTargets.All, LocalRigidbody.transform.position);
            }
        }

        public void OnSetInvincible(bool invincible)
        {
            this.invincible = invincible;
        }

        /// <summary>
        /// A blockable hit on a shielded character is absorbed and the shield drops after 0.4 s.
        /// Any other hit is broadcast, and each client's OnProjectileHit then lets the instance
        /// with authority issue the kill.
        /// </summary>
        public void OnLocalPlayerProjectileHit(bool blockable)
        {
            if (Cheats.IsCheatEnabled(Cheats.Type.Invulnerable))
            {
                return;
            }
            if (invincible)
            {
                return;
            }

            if (GameController.Instance.IsReplayState())
            {
                return;
            }

            if (isShielded && blockable)
            {
                if (!GameController.Instance.IsReplayState())
                {
                    Actions.SendAction(new CharacterShieldHitAction(this));
                }
                StartCoroutine(RemoveShieldDelayed());
            }
            else
            {
                photonView.RPC("RpcProjectileHit", PhotonTargets.All);
            }
        }

        /// <summary>
        /// Flashes locally and then on the other clients, so no client flashes twice.
        /// </summary>
        public void OnShieldHit()
        {
            HitShield();
            photonView.RPC("RpcHitShield", PhotonTargets.Others);
        }

        [PunRPC]
        private void RpcHitShield()
        {
            HitShield();
        }

        private void HitShield()
        {
            ExecuteEvents.Execute<ICharacterShieldedHandler>(gameObject, null, (x, y) => x.FlashShield());
        }

        IEnumerator RemoveShieldDelayed()
        {
            yield return new WaitForSeconds(0.4f);

            IsShielded = false;
        }

        [PunRPC]
        public void RpcProjectileHit()
        {
            ExecuteEvents.Execute<ICharacterStateHandler>(gameObject, null, (x, y) => x.OnProjectileHit());
        }

        /// <summary>
        /// Sets deathImpending before the RPC so repeated fall reports send only one kill.
        /// </summary>
        public void OnLocalPlayerFall()
        {
            if (this.HasGameAuthority() && !invincible && !deathImpending && !dead)
            {
                //We don't want to kill players outside the Character Game or End Game states.
                if(GameController.Instance.GetActiveState() != GameController.GameState.CharacterGame && GameController.Instance.GetActiveState() != GameController.GameState.EndGameState)
                {
                    return;
                }
                deathImpending = true;
                photonView.RPC("RpcKill", PhotonTargets.All, LocalRigidbody.transform.position);
            }
        }

        /// <summary>
        /// The same kill path as a fall, without the game-state check.
        /// </summary>
        public void ForceKillLevelGenState()
        {
            if (this.HasGameAuthority() && !invincible && !deathImpending && !dead)
            {
                deathImpending = true;
                photonView.RPC("RpcKill", PhotonTargets.All, LocalRigidbody.transform.position);
            }
        }

        /// <summary>
        /// Clears grounded.
        /// </summary>
        public void OnRemotePlayerFall()
        {
            grounded = false;
        }

        /// <summary>
        /// Each client records the kill action, and clients without authority snap to the sender's
        /// position if they are off by more than 0.75.
        /// </summary>
        [PunRPC]
        public void RpcKill(Vector3 position)
        {
            Actions.SendAction(new CharacterKillAction(gameObject));

            if (!this.HasGameAuthority() && Vector3.Distance(transform.position, position) > 0.75f)
            {
                transform.position = position;
            }
        }

        public void SetGrabbed(int viewId)
        {
            photonView.RPC("RpcSetGrabbed", PhotonTargets.All, viewId);
        }

        /// <summary>
        /// Parents the character under the grabber's attach point, centred in local x and z, keeps
        /// the world y at standingHeight, turns it to face 180°, and drops buffered moves.
        /// </summary>
        [PunRPC]
        private void RpcSetGrabbed(int viewId)
        {
            var pView = PhotonView.Find(viewId);
            var grabbingHand = pView.GetComponent<Grabber>().GetAttachTransform();
            StopMovement();
            LocalTransform.SetParent(grabbingHand);
            Vector3 newPos = LocalTransform.localPosition;
            newPos.x = 0;
            newPos.z = 0;
            LocalTransform.localPosition = newPos;
            LocalTransform.localScale = startingScale;
            Vector3 currPos = LocalTransform.position;
            currPos.y = standingHeight;
            LocalTransform.position = currPos;
            LocalTransform.DOLocalRotate(new Vector3(0, 180, 0), 0.25f, RotateMode.FastBeyond360);
            queuedInput = null;
            netMoveQueue.Clear();
            isGrabbed = true;
        }

        /// <summary>
        /// Applies the release locally at once and sends it only to the other clients.
        /// </summary>
        public void GrabRelease(Vector3 releasePosition)
        {
            RpcGrabRelease(releasePosition);
            photonView.RPC("RpcGrabRelease", PhotonTargets.Others, releasePosition);
        }

        /// <summary>
        /// Kills the grab rotation tween, slides to the release point in 0.125 s, and then finishes
        /// through StopMovement and OnMovementComplete. If the character is not held or is dead, it
        /// is only detached.
        /// </summary>
        [PunRPC]
        private void RpcGrabRelease(Vector3 releasePosition)
        {
            if (isGrabbed && !dead)
            {
                DOTween.Kill(LocalTransform, false);
                LocalTransform.localRotation = Quaternion.Euler(0, 180, 0);
                LocalTransform.SetParent(null);
                Vector3 endPos = releasePosition;
                endPos.y = standingHeight;
                LocalTransform.DOMove(endPos, 0.125f).OnComplete(() => {
                    queuedInput = null;
                    netMoveQueue.Clear();
                    StopMovement();
                    OnMovementComplete();
                });
            }
            else
            {
                isGrabbed = false;
                LocalTransform.SetParent(null);
            }
        }

        /// <summary>
        /// Looks up the collision child here too, so this works even if Start has not run yet.
        /// </summary>
        public void AllowProjectilesPassthrough(bool allow)
        {
            if(playerCollider == null)
            {
                playerCollider = transform.Find("Collision").GetComponent<Collider>();
            }
            if (allow)
            {
                playerCollider.gameObject.layer = LayerMask.NameToLayer(Layers.PlayerNoProjectiles);
            } else
            {
                playerCollider.gameObject.layer = LayerMask.NameToLayer(Layers.Player);
            }
        }

        /// <summary>
        /// Flattens the body to 5% height and holds it kinematic; crushed makes OnKill keep this
        /// shape.
        /// </summary>
        [PunRPC]
        private void RpcSquashCharacter()
        {
            StopMovement();
            crushed = true;
            LocalTransform.localScale = new Vector3(startingScale.x, startingScale.y * 0.05f, startingScale.z);
            LocalRigidbody.isKinematic = true;
        }

        public void SquashCharacter()
        {
            photonView.RPC("RpcSquashCharacter", PhotonTargets.All);
        }

        /// <summary>
        /// Skipped for invincible characters; otherwise every client marks the dismemberment and
        /// notifies its handlers.
        /// </summary>
        [PunRPC]
        private void RpcDismemberCharacter()
        {
            if (IsInvincible)
            {
                return;
            }
            hasDismembered = true;
            ExecuteEvents.Execute<ICharacterDismemberHandler>(gameObject, null, (x, y) => x.ApplyDismemberment());
        }

        /// <summary>
        /// The local flag lets only one RPC go out per life.
        /// </summary>
        public void DismemberCharacter()
        {
            if(!hasDismembered)
            {
                hasDismembered = true;
                photonView.RPC("RpcDismemberCharacter", PhotonTargets.All);
            }
        }

        public void ApplyDismemberment()
        {
        }

        public void FreezeCharacter(float duration, Vector3 freezePosition)
        {
            photonView.RPC("RpcFreezeCharacter", PhotonTargets.All, freezePosition, duration);
        }

        /// <summary>
        /// The freeze keeps the longer of the new and remaining durations, so 1.0 s arriving with
        /// 1.5 s left keeps 1.5 s. The body snaps to the sender's position at its starting scale.
        /// </summary>
        [PunRPC]
        public void RpcFreezeCharacter(Vector3 position, float duration)
        {
            frozenTimer = Mathf.Max(duration, frozenTimer);
            StopMovement();
            queuedInput = null;
            transform.position = position;
            transform.localScale = startingScale;
            ExecuteEvents.Execute<ICharacterFreezeHandler>(gameObject, null, (x, y) => x.CharacterFreezeAnimation());
        }


        public void CharacterFreezeAnimation()
        {
        }

        public void CharacterUnfreezeAnimation()
        {
        }

        /// <summary>
        /// Collision is disabled only for live spectating, not for replays.
        /// </summary>
        public void ForceSpectatorMode(bool replay)
        {
            if (!replay)
            {
                colliisonObject.SetActive(false);
            }
        }

        public void DisableForcedSpectatorMode()
        {
            colliisonObject.SetActive(true);
        }

        /// <summary>
        /// The reader must pull values in exactly the order the writer sends them, seven in all.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting)
            {
                //We own this player: send the others our data
                stream.SendNext(currentPosition);
                stream.SendNext(hasSpawned);
                stream.SendNext(spawnPosition);
                stream.SendNext(spawnRotation);
                stream.SendNext(slowedTimer);
                stream.SendNext(speedTimer);
                stream.SendNext(isShielded);
            }
            else
            {
                //Network player, receive data
                Vector3 newPos = (Vector3)stream.ReceiveNext();
                // The transform is snapped only on the first update or while the character sits at
                // the origin; after that, hops move it and only currentPosition is refreshed.
                if (currentPosition == unSetPosition || transform.position == Vector3.zero)
                {
                    transform.position = newPos;
                }
                currentPosition = newPos;
                hasSpawned = (bool)stream.ReceiveNext();
                spawnPosition = (Vector3)stream.ReceiveNext();
                spawnRotation = (Quaternion)stream.ReceiveNext();
                // Going through the setters triggers the slow, speed and shield effects on remote
                // clients too.
                SlowedTimer = (float)stream.ReceiveNext();
                SpeedTimer = (float)stream.ReceiveNext();
                IsShielded = (bool)stream.ReceiveNext();
            }
        }

        /// <summary>
        /// A speed boost cancels any slow, and ApplySlow below likewise cancels any boost.
        /// </summary>
        public void ApplySpeedBoost(float time)
        {
            SpeedTimer = time;
            SlowedTimer = 0;
        }

        public void ApplySlow(float time)
        {
            SpeedTimer = 0;
            SlowedTimer = time;
        }

        public void ApplyShield()
        {
            IsShielded = true;
        }
    }
}
