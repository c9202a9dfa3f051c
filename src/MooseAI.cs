/*
 * Runs a rideable moose enemy. Periodic AI makes it wander, charge players who move toward it and
 * ram them, and any client whose local player sits on the mount trigger takes network ownership
 * and steers it directly. Each frame, Update checks for the ship leaving and then runs
 * MooseUpdate. MooseUpdate spots state changes through currentBehaviourStateIndex, resets the
 * shared stateTimer, and runs the owner-only motion for rams, jumps and riding. Riding is tracked
 * in localRider and pendingMount, which are fed both by trigger events and by per-frame seat
 * polling. Animation, hoof steps, voices and the run loop are keyed to stateTimer and measured
 * ground speed, and each stage is wrapped so that one failure is logged once and does not stop the
 * others.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using GameNetcodeStuff;

namespace LethalMoose
{
    /// <summary>
    /// The behaviour state index is shared: every client reacts to it in OnStateChanged, but only
    /// the client where IsOwner is true moves the moose, and ownership passes to whoever mounts it.
    /// </summary>
    public class MooseAI : EnemyAI
    {
        /// <summary>
        /// Indexed by the state constants below, so the order must match them; here it is used only
        /// for log text.
        /// </summary>
        public static readonly string[] StateNames =
            { "Wander", "Charge", "Ram", "Mounted", "MountedRam", "MountedJump", "Tamed", "MountedLeap" };

        /// <summary>
        /// These are the values passed to SwitchToBehaviourState and read back from
        /// currentBehaviourStateIndex; they index StateNames.
        /// </summary>
        public const int Wander = 0, Charge = 1, Ram = 2, Mounted = 3, MountedRam = 4, MountedJump = 5, Tamed = 6, MountedLeap = 7;

        /// <summary>
        /// A legacy Animation component whose clips are looked up by name (Idle, Walk, Trot, Ram,
        /// Jump, Leap); every lookup first checks that the clip exists.
        /// </summary>
        public Animation anim;
        /// <summary>
        /// seat is moved onto spineBone every LateUpdate, and modelRoot is the transform that
        /// FallOver tips onto its side after death.
        /// </summary>
        public Transform seat, spineBone, modelRoot;
        public InteractTrigger mountTrigger;
        public SkinnedMeshRenderer bodyRenderer;

        /// <summary>
        /// tamed is set on a fresh mount while not enraged. enraged is set only in Enrage and is
        /// never cleared in this class, which also clears tamed.
        /// </summary>
        public bool tamed, enraged;
        /// <summary>
        /// ulong.MaxValue stands for no tamer; AITamed compares each player's actualClientId with
        /// this value.
        /// </summary>
        public ulong tamerClientId = ulong.MaxValue;

        /// <summary>
        /// Seconds since the last observed state change; it is reset in OnStateChanged and times
        /// attack windows, sound cues, jump phases and input guards.
        /// </summary>
        float stateTimer;
        string currentClip;
        Vector3 lastPos;
        /// <summary>
        /// A smoothed horizontal speed measured from position deltas, so it covers agent movement,
        /// rider steering and direct transform moves alike.
        /// </summary>
        float measuredSpeed;
        /// <summary>
        /// Makes sure one ram damages this client's local player at most once; it is cleared on
        /// every state change.
        /// </summary>
        bool hitLocalPlayerThisAttack;
        float sinceSpawn;
        int lastStateSeen = -1;
        /// <summary>
        /// The Time.time of the previous FindApproachingPlayer call, used to turn position deltas
        /// into velocities.
        /// </summary>
        float lastAggroCheck;
        /// <summary>
        /// Previous positions keyed by index in allPlayerScripts; an entry is removed when that
        /// slot is dead or not controlled.
        /// </summary>
        readonly Dictionary<int, Vector3> lastPlayerPos = new Dictionary<int, Vector3>();
        /// <summary>
        /// Until this time, a non-enraged moose in Wander ignores approaching players after giving
        /// up a chase.
        /// </summary>
        float calmUntil;
        /// <summary>
        /// Countdown, in AI interval steps, before a new wander destination is picked.
        /// </summary>
        float wanderWait;
        /// <summary>
        /// Time spent in the current charge; a non-enraged moose gives up after 14 s of charging.
        /// </summary>
        float chargeTime;
        /// <summary>
        /// Counts rams in one chase; after the fourth ram a non-enraged moose stops chasing.
        /// </summary>
        int ramsThisChase;
        /// <summary>
        /// Enemies already damaged during the current MountedRam, so each is hit at most once per
        /// swing.
        /// </summary>
        readonly HashSet<EnemyAI> hitEnemies = new HashSet<EnemyAI>();
        /// <summary>
        /// jumpStart is the fallback landing point, and jumpForward is the flattened heading that
        /// the rider can steer in mid-air.
        /// </summary>
        Vector3 jumpStart, jumpForward;
        /// <summary>
        /// Makes sure the agent is restored and Mounted is entered only once at the end of a jump.
        /// </summary>
        bool jumpAgentRestored;
        /// <summary>
        /// pendingMount means the local player is seated but the Mounted state has not started yet;
        /// pendingMountTime drives the 3 s timeout and the dismount grace periods.
        /// </summary>
        bool pendingMount;
        float pendingMountTime;
        /// <summary>
        /// Signed forward speed of the ridden moose, in world units per second; it is carried into
        /// jumps through jumpSpeed.
        /// </summary>
        float rideSpeed;
        /// <summary>
        /// The local player while they are seated on this moose on this client, otherwise null; it
        /// is the key that mount and dismount handling checks.
        /// </summary>
        PlayerControllerB localRider;
        /// <summary>
        /// Normalized phase and clip from the last hoof-step check; a crossing between the two
        /// phases plays a step.
        /// </summary>
        float lastStepPhase = -1f;
        string lastStepClip;
        /// <summary>
        /// The states left when entering Charge or Mounted, used to choose sounds and to skip cues
        /// when returning from a ram or jump.
        /// </summary>
        int lastStateBeforeCharge = -1, lastStateBeforeMount = -1;
        /// <summary>
        /// Value of stateTimer on the previous frame; At compares it with the current value to fire
        /// a cue on exactly one frame.
        /// </summary>
        float prevStateTimer;
        float nextIdleSound;
        /// <summary>
        /// A looping source for the run sound, created lazily on the first UpdateRunLoop call that
        /// has a clip.
        /// </summary>
        AudioSource runSrc;
        /// <summary>
        /// Set once the server has despawned this object; Update then skips all other work.
        /// </summary>
        bool despawnRequested;
        /// <summary>
        /// Cooldown after dismounting during which the mount trigger stays disabled.
        /// </summary>
        float remountBlockUntil;
        // mid-air flight
        float jumpSpeed, jumpDistanceDone, lastTravel, jumpBaseY;
        // Only log each distinct error once (up to 50 of them).
        static readonly HashSet<string> loggedErrors = new HashSet<string>();

        /// <summary>
        /// MountedJump and MountedLeap are the two states in which the navmesh agent is off and the
        /// owner moves the transform directly.
        /// </summary>
        static bool Airborne(int s) { return s == MountedJump || s == MountedLeap; }
        /// <summary>
        /// The four states with a rider; Rider returns a player only in these.
        /// </summary>
        static bool Ridden(int s) { return s == Mounted || s == MountedRam || s == MountedJump || s == MountedLeap; }

        /// <summary>
        /// Looks up an input action by name, first in the global InputSystem.actions and then in
        /// the player settings' PlayerInput; a missing action or any exception gives null, so
        /// callers fall back to direct keyboard or mouse checks.
        /// </summary>
        static InputAction act(string n)
        {
            try
            {
                var a = InputSystem.actions != null ? InputSystem.actions.FindAction(n, false) : null;
                if (a == null && IngamePlayerSettings.Instance != null)
                    a = IngamePlayerSettings.Instance.playerInput.actions.FindAction(n, false);
                return a;
            }
            catch { return null; }
        }
        /// <summary>
        /// True if the named action or the fallback key was pressed this frame, so input still
        /// works when the action cannot be found.
        /// </summary>
        static bool Pressed(string n, Key fallback)
        {
            var a = act(n);
            if (a != null && a.WasPressedThisFrame()) return true;
            return Keyboard.current != null && Keyboard.current[fallback].wasPressedThisFrame;
        }

        /// <summary>
        /// Logs an exception only the first time its location, type and message occur together. For
        /// example, a NullReferenceException thrown every frame in "Sounds" is logged once.
        /// </summary>
        static void Trap(string where, System.Exception e)
        {
            // Full first line (includes the exception message) identifies distinct failures.
            var first = where + e.GetType().Name + e.Message;
            // Count is checked before Add, so the set stops growing at 50 entries and later new
            // errors go unlogged.
            if (loggedErrors.Count < 50 && loggedErrors.Add(first))
                Plugin.Log.LogError("[" + where + "] " + e);
        }

        // ----- Networking-safe rider lookup ------------------------------------
        PlayerControllerB OwnerPlayer()
        {
            // Finds the controlled player whose client id matches the network owner. Because
            // mounting moves ownership to the rider, this is how the rider is identified on every
            // client.
            var sor = StartOfRound.Instance;
            if (sor == null) return null;
            foreach (var p in sor.allPlayerScripts)
                if (p != null && p.isPlayerControlled && p.actualClientId == OwnerClientId)
                    return p;
            return null;
        }
        public PlayerControllerB Rider
        {
            // Returns null outside the ridden states even though some player always owns the
            // object, so a wandering moose has no rider.
            get
            {
                int st = currentBehaviourStateIndex;
                return Ridden(st) ? OwnerPlayer() : null;
            }
        }
        bool IsRiddenByLocal
        {
            // True only on the client whose local player owns and rides the moose; it gates rider
            // input and the riding tip.
            get { var r = Rider; return r != null && r == GameNetworkManager.Instance.localPlayerController; }
        }

        // ----- Lifecycle -------------------------------------------------------
        public override void Awake()
        {
            // Hide flags on the whole hierarchy, inactive children included, are reset before base
            // setup; Start does the same again.
            ClearHideFlags();
            base.Awake();
        }

        // Clear any hide flags on the moose and all of its children.
        void ClearHideFlags()
        {
            // The root object is cleared here, and the loop covers every component and the
            // GameObject that carries it.
            gameObject.hideFlags = HideFlags.None;
            foreach (var c in GetComponentsInChildren<Component>(true))
            {
                if (c == null) continue;
                c.hideFlags = HideFlags.None;
                c.gameObject.hideFlags = HideFlags.None;
            }
        }

        void CheckOrbitDespawn()
        {
            // Runs every frame on every client. Each client ejects its own rider, but only the
            // server despawns the moose.
            var sor = StartOfRound.Instance;
            if (sor == null || despawnRequested) return;
            // Once the ship is leaving or in orbit, get the rider off; the server despawns in orbit.
            if (!sor.inShipPhase && (!sor.shipIsLeaving || sor.shipHasLanded)) return;
            if (localRider != null) ForceDismountLocal();
            // The despawn is networked, so it is limited to the server and to an object that is
            // actually spawned.
            if (!IsServer || thisNetworkObject == null || !thisNetworkObject.IsSpawned) return;
            if (sor.inShipPhase)
            {
                // Set before Despawn, so Update stops running moose logic even on the frame the
                // despawn is pending.
                despawnRequested = true;
                Plugin.Log.LogInfo("Ship is in orbit: despawning leftover moose");
                thisNetworkObject.Despawn();   // networkDespawn destroys this object
            }
        }

        public override void Start()
        {
            // Materials are assigned before base.Start, so the model already uses the moose
            // materials by the time base setup runs.
            ClearHideFlags();
            if (bodyRenderer != null) bodyRenderer.sharedMaterials = MooseAssets.Materials();
            base.Start();

            // Set after base.Start, so the configured health is the value that HitEnemy counts
            // down.
            enemyHP = Plugin.Cfg.Health.Value;
            agent.speed = Plugin.Cfg.WanderSpeed.Value;
            agent.acceleration = 12f;
            agent.angularSpeed = 220f;
            agent.stoppingDistance = 0.5f;
            // Seeds lastPos so that the first measuredSpeed sample is not a jump from the world
            // origin.
            lastPos = transform.position;
            if (anim != null) PlayLoop("Idle", 1f, 0f);

            SetupMountTrigger();
            // Audio setup is trapped separately, so a failure there still lets the mount trigger
            // and the scan nodes work.
            try { SetupAudio(); } catch (System.Exception e) { Trap("Audio", e); }

            // Point every scan node at the moose's own bestiary entry.
            if (Plugin.infoNode != null)
            {
                // Includes inactive scan nodes, so every one of them opens the same bestiary
                // entry.
                foreach (var sn in GetComponentsInChildren<ScanNodeProperties>(true))
                    sn.creatureScanID = Plugin.infoNode.creatureFileID;
            }

            // Borrow hit sounds from another enemy type if ours has none.
            if (enemyType.hitBodySFX == null || enemyType.hitEnemyVoiceSFX == null)
            {
                // Searches loaded EnemyType objects and copies both sounds from the first one that
                // has both; which type wins depends on the order the search returns.
                foreach (var et in Resources.FindObjectsOfTypeAll<EnemyType>())
                {
                    if (et != null && et != enemyType && et.hitBodySFX != null && et.hitEnemyVoiceSFX != null)
                    {
                        enemyType.hitBodySFX = et.hitBodySFX;
                        enemyType.hitEnemyVoiceSFX = et.hitEnemyVoiceSFX;
                        break;
                    }
                }
            }

            Plugin.Log.LogInfo("Bull moose spawned at " + transform.position);
        }

        void SetupMountTrigger()
        {
            // Copies seat behaviour from the first vehicle in VehiclesList that has a passenger
            // seat trigger, and falls back to any scene trigger's icon when none was found.
            if (mountTrigger == null) return;
            // Copy the Cruiser's passenger-seat behaviour so riding feels exactly like vanilla seats.
            try
            {
                var sor = StartOfRound.Instance;
                if (sor != null && sor.VehiclesList != null)
                {
                    foreach (var v in sor.VehiclesList)
                    {
                        if (v == null) continue;
                        var vc = v.GetComponent<VehicleController>();
                        if (vc == null || vc.passengerSeatTrigger == null) continue;
                        var ps = vc.passengerSeatTrigger;
                        mountTrigger.animationString = ps.animationString;
                        mountTrigger.stopAnimationString = ps.stopAnimationString;
                        mountTrigger.animationWaitTime = ps.animationWaitTime;
                        mountTrigger.hoverIcon = ps.hoverIcon;
                        mountTrigger.disabledHoverIcon = ps.disabledHoverIcon != null ? ps.disabledHoverIcon : ps.hoverIcon;
                        mountTrigger.clampLooking = ps.clampLooking;
                        mountTrigger.minVerticalClamp = ps.minVerticalClamp;
                        mountTrigger.maxVerticalClamp = ps.maxVerticalClamp;
                        // Horizontal look clamp is at least 100 degrees, so the rider can look
                        // around while turning.
                        mountTrigger.horizontalClamp = Mathf.Max(ps.horizontalClamp, 100f);
                        break;
                    }
                }
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogWarning("Could not copy Cruiser seat settings: " + e.Message);
            }
            // hoverIcon is the UI sprite the interaction prompt HUD uses.
            if (mountTrigger.hoverIcon == null)
            {
                // FindObjectsOfType only returns active objects; the first other trigger with an
                // icon supplies both the normal and the disabled icon.
                foreach (var t in Object.FindObjectsOfType<InteractTrigger>())
                {
                    if (t != null && t != mountTrigger && t.hoverIcon != null)
                    {
                        mountTrigger.hoverIcon = t.hoverIcon;
                        mountTrigger.disabledHoverIcon = t.hoverIcon;
                        break;
                    }
                }
            }
            // The early and the full interact events both call OnMountedLocal; the second call
            // does nothing because localRider already equals the player.
            mountTrigger.onInteractEarly.AddListener(p => { LogTrigger("onInteractEarly", p); OnMountedLocal(p); });
            mountTrigger.onInteract.AddListener(p => { LogTrigger("onInteract", p); OnMountedLocal(p); });
            // Cancelling the seat animation is the event route to dismounting; PollSeat catches
            // exits that raise no event.
            mountTrigger.onCancelAnimation.AddListener(p => { LogTrigger("onCancelAnimation", p); OnDismountedLocal(p); });
            Plugin.Log.LogInfo("Mount trigger ready (anim '" + mountTrigger.animationString
                + "', icon " + (mountTrigger.hoverIcon != null) + ")");
        }

        // ----- Update ----------------------------------------------------------
        public override void Update()
        {
            // The orbit check runs first, so nothing else touches the object after it is
            // despawned; each stage is trapped on its own so that one failing stage does not block
            // the next.
            try { CheckOrbitDespawn(); } catch (System.Exception e) { Trap("OrbitDespawn", e); }
            if (despawnRequested) return;
            try { base.Update(); } catch (System.Exception e) { Trap("EnemyAI.Update", e); }
            try { MooseUpdate(); } catch (System.Exception e) { Trap("Moose.Update", e); }
        }

        /// <summary>
        /// Every-client frame logic: it tracks state changes and speed, updates animation, trigger,
        /// ram hits, sounds and seat polling, and lets the rider dismount with Interact only 0.6 s
        /// into the state and 0.8 s after mounting, so the press that mounted cannot dismount at
        /// once. The owner then runs per-state motion and turns a pending mount into Mounted, while
        /// any client abandons a mount that has not started within 3 s.
        /// </summary>
        void MooseUpdate()
        {
            float dt = Time.deltaTime;
            sinceSpawn += dt;
            int st = currentBehaviourStateIndex;
            // Polling the index means OnStateChanged runs on whichever client sees the new value,
            // whether or not it made the switch.
            if (st != lastStateSeen) { OnStateChanged(lastStateSeen, st); lastStateSeen = st; }
            prevStateTimer = stateTimer;
            stateTimer += dt;
            // Only horizontal displacement counts, so the vertical motion of jumps does not push
            // the walk animation into a trot.
            Vector3 d = transform.position - lastPos; d.y = 0;
            lastPos = transform.position;
            // The blend factor is dt × 6, so at 60 fps each frame moves 10% toward the new sample.
            // For example, steady movement of 0.05 per frame reads 3 units/s, and the first frame
            // up from zero gives 0.3.
            if (dt > 0) measuredSpeed = Mathf.Lerp(measuredSpeed, d.magnitude / dt, Mathf.Clamp01(dt * 6f));

            // A dead moose keeps the speed measurement but skips everything else after stopping
            // the run loop and ejecting the local rider.
            if (isEnemyDead)
            {
                if (runSrc != null && runSrc.isPlaying) runSrc.Stop();
                if (IsRiddenByLocal || localRider != null) ForceDismountLocal();
                return;
            }
            try { UpdateAnimation(); } catch (System.Exception e) { Trap("Animation", e); }
            try { UpdateMountTrigger(); } catch (System.Exception e) { Trap("MountTrigger", e); }
            try { CheckLocalPlayerHit(); } catch (System.Exception e) { Trap("RamHit", e); }
            try { UpdateSounds(); } catch (System.Exception e) { Trap("Sounds", e); }
            // Polling backs up the trigger events: it detects a local player who sat down or left
            // without a callback firing.
            try { PollSeat(); } catch (System.Exception e) { Trap("PollSeat", e); }
            // Manual dismount: interact
            if (localRider != null && stateTimer > 0.6f && Time.time - pendingMountTime > 0.8f
                && Pressed("Interact", Key.E))
            { ForceDismountLocal(); return; }

            // Motion for rams, jumps and riding is applied only on the owner, which during riding
            // is the rider's client, so steering reacts without a network round trip.
            if (IsOwner)
            {
                try
                {
                    switch (st)
                    {
                        case Ram: case MountedRam:
                            OwnerAttackUpdate(st); break;
                        case MountedJump: case MountedLeap:
                            OwnerJumpUpdate(st == MountedLeap); break;
                        case Mounted:
                            OwnerRideUpdate(); break;
                    }
                }
                catch (System.Exception e) { Trap("Owner." + StateNames[st], e); }

                // Ownership requested in OnMountedLocal may take time to arrive; once it has, and
                // the moose is still free, the owner starts riding.
                if (pendingMount && Time.time - pendingMountTime < 3f)
                {
                    if (st == Wander || st == Tamed)
                    {
                        pendingMount = false;
                        Plugin.Log.LogInfo("Riding started (I own the moose)");
                        SwitchToBehaviourState(Mounted);
                    }
                }
            }

            // Runs on any client: if ownership or the state switch never arrived within 3 s, the
            // local player is put back down.
            if (pendingMount && Time.time - pendingMountTime > 3f)
            {
                Plugin.Log.LogWarning("Riding didn't start within 3 s (owner " + OwnerClientId
                    + ", IsOwner " + IsOwner + ", state " + StateNames[currentBehaviourStateIndex] + "), getting off");
                pendingMount = false;
                ForceDismountLocal();
            }

            // Dead-man guard: rider gone (disconnect) -> moose becomes free again.
            if (IsOwner && Ridden(st) && sinceStateChange > 1.0f)
            {
                // After one second in a ridden state, a missing, dead or unseated rider frees the
                // moose. It becomes Tamed, or Wander if enraged; the delay gives the seat
                // animation time to set the rider's flags.
                var rider = Rider;
                bool seatStuck = rider != null && !rider.isPlayerDead && rider.inSpecialInteractAnimation;
                if (!seatStuck)
                {
                    Plugin.Log.LogInfo("Rider is gone, the moose is free (" + (enraged ? "furious" : "tamed") + ")");
                    SwitchToBehaviourState(enraged ? Wander : Tamed);
                }
            }
        }

        /// <summary>
        /// stateTimer already restarts on every state change, so it doubles as the time since the
        /// last change.
        /// </summary>
        float sinceStateChange => stateTimer;

        void LateUpdate()
        {
            // Runs after animation, so the seat follows this frame's spine pose. RiderHeight and
            // the 0.1 forward nudge both scale with the moose.
            if (seat != null && spineBone != null)
            {
                // Sit on the spine, raised by the rider height, with a small forward nudge.
                seat.position = spineBone.position + transform.up * (Plugin.Cfg.RiderHeight.Value * Plugin.Scale)
                    + transform.forward * (0.1f * Plugin.Scale);
                seat.rotation = transform.rotation;
            }
        }

        void OnStateChanged(int from, int to)
        {
            // Resets the per-state timer and the per-attack hit tracking on every client that sees
            // the change.
            stateTimer = 0f;
            prevStateTimer = -1f;
            if (to == Charge) lastStateBeforeCharge = from;
            if (to == Mounted) lastStateBeforeMount = from;
            hitLocalPlayerThisAttack = false;
            hitEnemies.Clear();
            // A jump left any way but its landing (getting off, the rider gone) leaves the agent
            // off, so the owner restores it and snaps it to the navmesh, as Enrage does.
            if (IsOwner && Airborne(from) && !agent.enabled)
            {
                agent.enabled = true;
                if (NavMesh.SamplePosition(transform.position, out var nh, 4f * Plugin.Scale, -1)) agent.Warp(nh.position);
            }

            // Taming happens only on a fresh mount. Returning to Mounted after a ram or a jump, or
            // while enraged, leaves tamed as it was.
            if (to == Mounted && from != MountedRam && !Airborne(from) && !enraged)
            {
                tamed = true;
                // By the time Mounted starts, ownership has passed to the rider, so the rider's
                // client id becomes the tamer that AITamed follows.
                tamerClientId = OwnerClientId;
            }

            // Each ram or jump restarts its one-shot clip on every client, while only the owner
            // starts the jump motion that moves the transform.
            if (to == Ram || to == MountedRam) PlayOnce("Ram");
            if (to == MountedJump || to == MountedLeap)
            {
                PlayOnce(to == MountedLeap ? "Leap" : "Jump");
                if (IsOwner) BeginJump(to == MountedLeap);
            }
            // Base pathing is switched off and agent rotation disabled, because OwnerRideUpdate
            // rotates the transform itself and moves the agent by hand.
            if (to == Mounted && IsOwner)
            {
                moveTowardsDestination = false;
                movingTowardsTargetPlayer = false;
                if (agent.enabled && agent.isOnNavMesh) agent.ResetPath();
                agent.updateRotation = false;
            }
            // Returning to any AI-driven state gives rotation back to the agent so that it faces
            // along its path.
            if (to == Wander || to == Tamed || to == Charge)
            {
                if (IsOwner) agent.updateRotation = true;
            }

            // The controls tip appears only for the local rider on a fresh mount, not when coming
            // back from a ram or a jump.
            if (IsRiddenByLocal && to == Mounted && from != MountedRam && !Airborne(from))
                HUDManager.Instance.DisplayTip("Riding the moose",
                    "W/S: move   A/D: turn   Sprint: run\nLeft click: ram   Space: jump   E: get off", false, false, "");
            if (Plugin.Cfg.Debug.Value || to == Charge || to == Mounted)
                Plugin.Log.LogInfo("Moose state " + (from >= 0 ? StateNames[from] : "-") + " -> " + StateNames[to] + " owner " + OwnerClientId);
        }

        void PlayLoop(string clip, float speed, float fade)
        {
            // Clip speed is set on every call, but the clip is restarted only when it changes, so
            // calling this every frame just retunes the speed.
            if (anim == null || anim[clip] == null) return;
            anim[clip].speed = speed;
            if (currentClip != clip)
            {
                if (fade > 0f) anim.CrossFade(clip, fade); else anim.Play(clip);
                currentClip = clip;
            }
        }
        void PlayOnce(string clip)
        {
            // Rewinds and crossfades even when the clip is already current, so back-to-back rams
            // or jumps each play from the start.
            if (anim == null || anim[clip] == null) return;
            anim[clip].speed = 1f;
            anim[clip].time = 0f;
            anim.CrossFade(clip, 0.12f);
            currentClip = clip;
        }

        void UpdateAnimation()
        {
            int st = currentBehaviourStateIndex;
            // One-shot states keep their clip until OnStateChanged plays something else.
            if (st == Ram || st == MountedRam || Airborne(st)) return;

            // Stunned playback runs at 15% speed. With Scale 1, a speed of 1.65 plays Walk at 1.5x
            // (1.65 / 1.1), and a speed of 4.23 plays Trot at 1.5x (4.23 / 2.82).
            float timeScale = stunNormalizedTimer > 0 ? 0.15f : 1f;
            float spd = measuredSpeed;
            if (spd < 0.3f)
                PlayLoop("Idle", timeScale, 0.3f);
            else if (spd < 2.3f * Plugin.Scale)
                PlayLoop("Walk", Mathf.Clamp(spd / (1.1f * Plugin.Scale), 0.6f, 2.2f) * timeScale, 0.25f);
            else
                PlayLoop("Trot", Mathf.Clamp(spd / (2.82f * Plugin.Scale), 0.7f, 2.4f) * timeScale, 0.2f);
        }

        void UpdateMountTrigger()
        {
            if (mountTrigger == null) return;
            int st = currentBehaviourStateIndex;
            // Only a living, non-enraged moose in Wander or Tamed can be mounted, whether or not
            // it has been tamed; a running seat animation or the remount cooldown also blocks it.
            bool free = (st == Wander || st == Tamed) && !isEnemyDead && !enraged;
            if (mountTrigger.isPlayingSpecialAnimation || Time.time < remountBlockUntil) free = false;
            mountTrigger.interactable = free;
            mountTrigger.hoverTip = tamed ? "Ride moose : [E]" : "Mount moose : [E]";
            // The disabled tip gives the reason; every ridden or attacking state other than Charge
            // and Ram reads as ridden.
            mountTrigger.disabledHoverTip = isEnemyDead ? ""
                : enraged ? "It's furious!" : (st == Charge || st == Ram ? "It's angry!" : "Someone is riding it");
        }

        // Polled every frame, in addition to the trigger events.
        bool LocalSeated(out PlayerControllerB lp)
        {
            // Any one of three signs counts as sitting on this moose, but only for a living local
            // player who is in a special interact animation.
            lp = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
            if (lp == null || lp.isPlayerDead || !lp.inSpecialInteractAnimation) return false;
            return lp.currentTriggerInAnimationWith == mountTrigger
                || lp.overridePhysicsParent == transform
                || (mountTrigger != null && mountTrigger.lockedPlayer == lp.transform);
        }
        void PollSeat()
        {
            // A not-seated reading is ignored for 1.5 s after pendingMountTime, so the moments
            // right after mounting cannot count as leaving.
            bool isSeated = LocalSeated(out var lp);
            if (isSeated && localRider == null) { Plugin.Log.LogInfo("Seat check: local player is on the moose"); OnMountedLocal(lp); }
            else if (!isSeated && localRider != null && Time.time - pendingMountTime > 1.5f)
            { Plugin.Log.LogInfo("Seat check: local player left the seat"); OnDismountedLocal(localRider); }
        }
        void LogTrigger(string what, PlayerControllerB p)
        {
            // Logs who fired which trigger event, along with the state and owner at that moment.
            Plugin.Log.LogInfo("Mount trigger: " + what + " by " + (p != null ? p.playerUsername : "?")
                + " (state " + StateNames[currentBehaviourStateIndex] + ", owner " + OwnerClientId + ")");
        }

        void OnMountedLocal(PlayerControllerB player)
        {
            // Both trigger events and PollSeat call this; only the local player counts, and a
            // repeat call for the same rider returns at once.
            if (player == null || player != GameNetworkManager.Instance.localPlayerController) return;
            if (localRider == player) return;
            int st = currentBehaviourStateIndex;
            // When the moose cannot be ridden, the player is still seated by the trigger, so they
            // are recorded and then torn down.
            if (isEnemyDead || enraged || (st != Wander && st != Tamed))
            {
                Plugin.Log.LogInfo("Can't ride now (state " + StateNames[st] + (isEnemyDead ? ", dead" : "") + "), getting off");
                localRider = player;   // force teardown
                ForceDismountLocal();
                return;
            }
            Plugin.Log.LogInfo("Mounting moose (owner " + OwnerClientId + ", me " + player.actualClientId + ")");
            localRider = player;
            // Starting at zero speed keeps a stale rideSpeed from a previous ride from moving the
            // moose on mount.
            rideSpeed = 0f;
            pendingMount = true;
            pendingMountTime = Time.time;

            // The owner client moves the moose, so the rider must become the owner; MooseUpdate
            // enters Mounted once IsOwner becomes true.
            if (!IsOwner)
                ChangeOwnershipOfEnemy(player.actualClientId);
        }

        void OnDismountedLocal(PlayerControllerB player)
        {
            if (player == null || player != GameNetworkManager.Instance.localPlayerController) return;
            // Returns early when not riding or pending, so the teleport and the state switch
            // happen only once even when several dismount paths fire.
            if (localRider == null && !pendingMount) return;
            localRider = null;
            pendingMount = false;
            // Blocks the trigger for 1.2 s so the same press cannot mount again right away.
            remountBlockUntil = Time.time + 1.2f;
            Plugin.Log.LogInfo("Got off the moose");
            int back = enraged ? Wander : Tamed;
            // Only the owner switches state, and only out of a ridden state, so a moose that was
            // already charging or enraged keeps its state.
            if (IsOwner && !isEnemyDead && currentBehaviourStateIndex != back && Ridden(currentBehaviourStateIndex))
                SwitchToBehaviourState(back);
            // Put the player down beside the moose.
            if (player.isPlayerDead) return;
            // Places the player 1.8 scaled units to the moose's left and slightly up, then snaps
            // that point to the navmesh within 3 units when one is found.
            var off = transform.position - transform.right * (1.8f * Plugin.Scale) + Vector3.up * 0.3f;
            if (NavMesh.SamplePosition(off, out var nh, 3f, -1)) off = nh.position + Vector3.up * 0.1f;
            player.TeleportPlayer(off, false, 0f, false, true);
        }

        void ForceDismountLocal()
        {
            // Stops the trigger's seat animation. If the player is still marked as in this
            // trigger's animation, the flags are cleared by hand and the normal dismount runs; the
            // local rider is cleared in every case.
            var p = localRider;
            try
            {
                if (mountTrigger != null && p != null) mountTrigger.StopSpecialAnimation();
            }
            catch (System.Exception e) { Trap("StopSpecialAnimation", e); }

            if (p != null && p.inSpecialInteractAnimation && p.currentTriggerInAnimationWith == mountTrigger)
            {
                p.inSpecialInteractAnimation = false;
                p.inVehicleAnimation = false;
                p.clampLooking = false;
                // The physics parent is cleared only if it is this moose, so a parent set by
                // something else is kept.
                if (p.overridePhysicsParent == transform) p.overridePhysicsParent = null;
                p.currentTriggerInAnimationWith = null;
                OnDismountedLocal(p);
            }
            localRider = null;
        }

        // ----- Synced server-side AI -------------------------------------------
        public override void DoAIInterval()
        {
            // Periodic AI decisions. They are skipped when the moose is dead, every player is
            // dead, the moose is airborne or the agent is disabled, and a stun zeroes speed before
            // any decision.
            if (isEnemyDead || StartOfRound.Instance.allPlayersDead) return;
            int st = currentBehaviourStateIndex;
            if (Airborne(st)) return;
            if (!agent.enabled) return;
            base.DoAIInterval();
            if (stunNormalizedTimer > 0f)
            {
                agent.speed = 0f;
                return;
            }

            switch (st)
            {
                case Wander:
                    AIWander();
                    break;
                case Charge:
                    AICharge();
                    break;
                case Tamed:
                    // An enraged moose in Tamed behaves as in Wander, which retargets at once
                    // through NearestTarget.
                    if (enraged) AIWander(); else AITamed();
                    break;
                default:
                    // During rams and riding, base pathing is kept off so it does not fight the
                    // owner's own motion.
                    moveTowardsDestination = false;
                    break;
            }
        }

        void AIWander()
        {
            // An enraged moose charges the nearest player in range it can see, while an untamed
            // one charges a player running at it once calmUntil has passed. A tamed, non-enraged
            // moose never starts a charge here.
            agent.speed = Plugin.Cfg.WanderSpeed.Value;

            if (enraged)
            {
                var t = NearestTarget(Plugin.Cfg.EnragedRange.Value * Plugin.Scale, true);
                if (t != null)
                {
                    targetPlayer = t;
                    chargeTime = 0f;
                    ramsThisChase = 0;
                    SwitchToBehaviourState(Charge);
                    return;
                }
            }
            else if (!tamed && Time.time > calmUntil)
            {
                var approaching = FindApproachingPlayer();
                if (approaching != null)
                {
                    targetPlayer = approaching;
                    chargeTime = 0f;
                    ramsThisChase = 0;
                    SwitchToBehaviourState(Charge);
                    return;
                }
            }

            // Roaming: arriving within 2.5 units starts a 4–12 s wait counted down by
            // AIIntervalTime. Up to 8 random nodes between 8 and 45 units away are then tried, and
            // the wait is reset to 1 so failed picks retry about a second later.
            if (!moveTowardsDestination || Vector3.Distance(transform.position, destination) < 2.5f)
            {
                if (moveTowardsDestination)
                {
                    moveTowardsDestination = false;
                    // For example, a wait of 6 counted down by an interval of 0.5 takes 12 AI
                    // calls before a new node is chosen.
                    wanderWait = Random.Range(4f, 12f);
                }
                wanderWait -= AIIntervalTime;
                if (wanderWait <= 0f && allAINodes != null && allAINodes.Length > 0)
                {
                    for (int tries = 0; tries < 8; tries++)
                    {
                        var node = allAINodes[Random.Range(0, allAINodes.Length)];
                        if (node == null) continue;
                        float dist = Vector3.Distance(node.transform.position, transform.position);
                        if (dist < 8f || dist > 45f) continue;
                        if (SetDestinationToPosition(node.transform.position, true))
                            break;
                    }
                    wanderWait = 1f;
                }
            }
        }

        // ----- Player approach detection ----------------------------------------
        // Watch each player's movement between checks and react to one who is moving
        // toward this moose fast enough within range and in line of sight.
        PlayerControllerB FindApproachingPlayer()
        {
            // Velocities come from the time between calls. A player's first sighting, and any gap
            // over a second, only records the position.
            float now = Time.time;
            float dt = now - lastAggroCheck;
            lastAggroCheck = now;

            var sor = StartOfRound.Instance;
            PlayerControllerB best = null;
            float bestScore = 0f;
            for (int i = 0; i < sor.allPlayerScripts.Length; i++)
            {
                var p = sor.allPlayerScripts[i];
                // A slot with no controlled, living player forgets its position, so a player who
                // comes back starts fresh.
                if (p == null || !p.isPlayerControlled || p.isPlayerDead) { lastPlayerPos.Remove(i); continue; }
                var pos = p.transform.position;
                bool had = lastPlayerPos.TryGetValue(i, out var prev);
                // The position is recorded before the indoor, ship, interaction and crouch
                // filters, so a player who stands up has a valid previous sample.
                lastPlayerPos[i] = pos;
                if (!had || dt <= 0f || dt > 1f) continue;

                // Ignore players indoors, in the ship, in an interaction or crouching.
                if (p.isInsideFactory || p.isInHangarShipRoom || p.inSpecialInteractAnimation || p.isCrouching) continue;
                Vector3 vel = (pos - prev) / dt;
                vel.y = 0f;
                Vector3 toMoose = transform.position - pos;
                toMoose.y = 0f;
                float dist = toMoose.magnitude;
                if (dist < 0.1f) continue;
                float approach = Vector3.Dot(vel, toMoose / dist);   // m/s toward this moose
                float speed = vel.magnitude;
                bool running = speed > Plugin.Cfg.RunSpeedThreshold.Value;
                // Running players trigger from farther away. The approach speed must also pass its
                // own threshold, so moving past the moose sideways does not count.
                float range = running ? Plugin.Cfg.RunAggroRange.Value : Plugin.Cfg.WalkAggroRange.Value;
                if (dist > range) continue;
                if (approach < Plugin.Cfg.ApproachSpeedThreshold.Value) continue;
                // A line from the eye to the player's camera that hits level geometry means the
                // player is unseen.
                if (eye != null && Physics.Linecast(eye.position, p.gameplayCamera.transform.position,
                        sor.collidersAndRoomMaskAndDefault, QueryTriggerInteraction.Ignore))
                    continue;

                // Closer, faster approaches score higher. For example, 6 units/s at a distance of
                // 12 scores 0.5, while 3 units/s at a distance of 2 scores 1.5 and wins.
                float score = approach / Mathf.Max(dist, 1f);
                if (score > bestScore) { bestScore = score; best = p; }
            }
            return best;
        }

        PlayerControllerB NearestTarget(float range, bool needSight)
        {
            // bestDist starts at range, so only players strictly closer than range count. The
            // rider is skipped, and sight is checked only beyond 6 scaled units.
            PlayerControllerB best = null;
            float bestDist = range;
            var sor = StartOfRound.Instance;
            foreach (var p in sor.allPlayerScripts)
            {
                if (p == null || !p.isPlayerControlled || p.isPlayerDead) continue;
                if (p.isInsideFactory || p.isInHangarShipRoom) continue;
                if (p == Rider) continue;
                float d = Vector3.Distance(p.transform.position, transform.position);
                if (d >= bestDist) continue;
                if (needSight && eye != null && d > 6f * Plugin.Scale &&
                    Physics.Linecast(eye.position, p.gameplayCamera.transform.position,
                        sor.collidersAndRoomMaskAndDefault, QueryTriggerInteraction.Ignore)) continue;
                best = p;
                bestDist = d;
            }
            return best;
        }

        bool ValidTarget(PlayerControllerB p, float maxDist)
        {
            // A target must be alive, controlled, outdoors, off the ship and strictly within
            // maxDist.
            return p != null && p.isPlayerControlled && !p.isPlayerDead
                && !p.isInsideFactory && !p.isInHangarShipRoom
                && Vector3.Distance(p.transform.position, transform.position) < maxDist;
        }

        void AICharge()
        {
            // chargeTime grows by one AI interval per call and is reset whenever a new target or
            // ram starts.
            chargeTime += AIIntervalTime;

            // An enraged moose replaces a lost or distant target with the nearest player, without
            // a sight check; it allows 1.5 times the range before switching.
            if (enraged && !ValidTarget(targetPlayer, Plugin.Cfg.EnragedRange.Value * Plugin.Scale * 1.5f))
            {
                targetPlayer = NearestTarget(Plugin.Cfg.EnragedRange.Value * Plugin.Scale, false);
                chargeTime = 0f;
            }
            // A non-enraged moose gives up beyond 35 scaled units or after 14 s and calms for 6 s;
            // an enraged one gives up only with no valid target.
            if (!ValidTarget(targetPlayer, enraged ? 999f : 35f * Plugin.Scale) || (!enraged && chargeTime > 14f))
            {
                targetPlayer = null;
                calmUntil = Time.time + 6f;
                moveTowardsDestination = false;
                SwitchToBehaviourState(Wander);
                return;
            }

            agent.speed = Plugin.Cfg.ChargeSpeed.Value;
            SetDestinationToPosition(targetPlayer.transform.position);

            Vector3 toP = targetPlayer.transform.position - transform.position;
            toP.y = 0f;
            // The ram starts when the target is within RamStartDistance scaled and within 50
            // degrees of the moose's forward direction on the flat.
            if (toP.magnitude < Plugin.Cfg.RamStartDistance.Value * Plugin.Scale && Vector3.Angle(transform.forward, toP) < 50f)
            {
                moveTowardsDestination = false;
                if (agent.isOnNavMesh) agent.ResetPath();
                // Counted as each ram starts; OwnerAttackUpdate stops chasing once four rams are
                // done.
                ramsThisChase++;
                SwitchToBehaviourState(Ram);
            }
        }

        void AITamed()
        {
            // Looks for the tamer by client id; with no tamer, or a tamer who is indoors or on the
            // ship, the moose wanders slowly instead.
            PlayerControllerB owner = null;
            foreach (var p in StartOfRound.Instance.allPlayerScripts)
                if (p != null && p.isPlayerControlled && !p.isPlayerDead && p.actualClientId == tamerClientId) owner = p;

            if (owner == null || owner.isInsideFactory || owner.isInHangarShipRoom)
            {
                AIWanderTamed();
                return;
            }
            float dist = Vector3.Distance(owner.transform.position, transform.position);
            // Follows with hysteresis: it moves only when farther than 7 scaled units and stops
            // when closer than 5, aiming 4 units short of the owner. For example, at a distance of
            // 20 with Scale 1 it moves at 0.9 × ChargeSpeed toward a point 4 units before the
            // owner.
            if (dist > 7f * Plugin.Scale)
            {
                agent.speed = dist > 18f * Plugin.Scale ? Plugin.Cfg.ChargeSpeed.Value * 0.9f : Plugin.Cfg.WanderSpeed.Value * 1.4f;
                Vector3 toward = (owner.transform.position - transform.position).normalized;
                SetDestinationToPosition(owner.transform.position - toward * (4f * Plugin.Scale), true);
            }
            else if (dist < 5f * Plugin.Scale)
            {
                moveTowardsDestination = false;
                if (agent.isOnNavMesh) agent.ResetPath();
            }
        }

        void AIWanderTamed()
        {
            agent.speed = Plugin.Cfg.WanderSpeed.Value;
            // An idle moose has a 2% chance per AI interval to walk to a random node within 30
            // units, with a single try.
            if (!moveTowardsDestination && allAINodes != null && allAINodes.Length > 0 && Random.value < 0.02f)
            {
                var node = allAINodes[Random.Range(0, allAINodes.Length)];
                if (node != null && Vector3.Distance(node.transform.position, transform.position) < 30f)
                    SetDestinationToPosition(node.transform.position, true);
            }
        }

        // ----- Attacks ---------------------------------------------------------
        void OwnerAttackUpdate(int st)
        {
            // The ram timeline runs on stateTimer. A ground ram aims at the target until 0.32 s,
            // the lunge runs from 0.30 to 0.66 s, and the mounted ram's hit window runs from 0.55
            // to 0.75 s. The next state is chosen when the clip ends.
            float t = stateTimer;
            // Kept off every frame, so base pathing does not steer the moose during the lunge.
            moveTowardsDestination = false;

            if (st == Ram && t < 0.32f && targetPlayer != null)
            {
                Vector3 d = targetPlayer.transform.position - transform.position;
                d.y = 0;
                if (d.sqrMagnitude > 0.01f)
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(d), 360f * Time.deltaTime);
            }
            // Lunge phase (0.30-0.66)
            if (t > 0.30f && t < 0.66f && agent.enabled && agent.isOnNavMesh)
            {
                // The lunge spreads LungeDistance across the 0.36 s window. For example, 3 units
                // at Scale 1 moves at about 8.33 units/s, and each frame's step is checked against
                // walls.
                Vector3 step = transform.forward * (Plugin.Cfg.LungeDistance.Value * Plugin.Scale / 0.36f) * Time.deltaTime;
                if (!Blocked(transform.forward, step.magnitude))
                    agent.Move(step);
            }
            // Rider attack swing
            if (st == MountedRam && t > 0.55f && t < 0.75f)
                HitEnemiesInFront();

            if (t >= MooseAssets.ClipLength("Ram"))
            {
                // A mounted ram returns to riding. A ground ram keeps charging if enraged, or if
                // the target is within 12 scaled units and fewer than four rams have been done;
                // otherwise the moose calms for 5 s.
                if (st == MountedRam)
                {
                    SwitchToBehaviourState(Mounted);
                }
                else
                {
                    if (enraged)
                    {
                        chargeTime = 0f;
                        SwitchToBehaviourState(Charge);
                    }
                    else if (ValidTarget(targetPlayer, 12f * Plugin.Scale) && ramsThisChase < 4)
                    {
                        chargeTime = 0f;
                        SwitchToBehaviourState(Charge);
                    }
                    else
                    {
                        targetPlayer = null;
                        calmUntil = Time.time + 5f;
                        SwitchToBehaviourState(Wander);
                    }
                }
            }
        }

        /// <summary>
        /// Approximate head position: 2.1 forward and 1.5 up, both scaled; ram hit tests measure
        /// from it.
        /// </summary>
        Vector3 HeadPoint() { return transform.position + (transform.forward * 2.1f + Vector3.up * 1.5f) * Plugin.Scale; }

        void HitEnemiesInFront()
        {
            // A sphere of radius 2.3 scaled, placed 0.6 ahead of the head, on the enemy layer
            // only, with trigger colliders included. It runs on the owner, and the damage is
            // credited to the rider.
            int enemyMask = 1 << Plugin.EnemiesLayer;
            var hits = Physics.OverlapSphere(HeadPoint() + transform.forward * (0.6f * Plugin.Scale), 2.3f * Plugin.Scale, enemyMask, QueryTriggerInteraction.Collide);
            foreach (var h in hits)
            {
                var cd = h.GetComponent<EnemyAICollisionDetect>();
                if (cd == null || cd.mainScript == null || cd.mainScript == this || cd.mainScript.isEnemyDead) continue;
                // hitEnemies is cleared on each state change, so each enemy takes damage at most
                // once per mounted ram.
                if (hitEnemies.Contains(cd.mainScript)) continue;
                hitEnemies.Add(cd.mainScript);
                cd.mainScript.HitEnemyOnLocalClient(Plugin.Cfg.MountedRamDamage.Value, transform.forward, Rider, true, -1);
            }
        }

        void CheckLocalPlayerHit()
        {
            // Runs on every client, but each one only tests its own local player, so the hit
            // player applies their own damage. The window is 0.48–0.80 s into a ram.
            int st = currentBehaviourStateIndex;
            if (hitLocalPlayerThisAttack) return;
            bool grounded = st == Ram;
            // Mounted rams hurt other players only when the config allows it, and the rider is
            // always skipped.
            bool mounted = st == MountedRam && Plugin.Cfg.MountedRamHitsPlayers.Value;
            if (!grounded && !mounted) return;
            if (stateTimer < 0.48f || stateTimer > 0.80f) return;

            var p = GameNetworkManager.Instance.localPlayerController;
            if (p == null || p.isPlayerDead || !p.isPlayerControlled) return;
            if (p == Rider) return;

            Vector3 pTarget = p.transform.position + Vector3.up * 1.3f;
            Vector3 head = HeadPoint();
            Vector3 toP = pTarget - transform.position; toP.y = 0;
            // A dot product above 0.2 on the flat keeps hits to roughly 78 degrees either side of
            // forward, measured from the moose's centre.
            bool inFront = Vector3.Dot(toP.normalized, transform.forward) > 0.2f;
            float dist = Vector3.Distance(pTarget, head);
            if (inFront && dist < Plugin.Cfg.RamHitRadius.Value * Plugin.Scale)
            {
                hitLocalPlayerThisAttack = true;
                // Knockback points forward and tilted up by about 24 degrees (0.45 up before
                // normalizing), scaled to RamKnockback.
                Vector3 kb = (transform.forward + Vector3.up * 0.45f).normalized * Plugin.Cfg.RamKnockback.Value;
                p.DamagePlayer(Plugin.Cfg.RamDamage.Value, true, true, CauseOfDeath.Bludgeoning, 0, false, kb);
            }
        }

        // ----- Rider controls (owner client, instant local response) -----------
        void OwnerRideUpdate()
        {
            // Runs only on the rider's own client, which is also the owner. Attack and jump inputs
            // are ignored for the first 0.4 s of Mounted, so the press that ended a ram or a jump
            // does not fire again.
            if (!IsRiddenByLocal) return;
            var p = Rider;
            // attack (left click) and jump
            if (stateTimer > 0.4f)
            {
                var mouse = Mouse.current;
                var atk = act("ActivateItem");
                bool attackPressed = (atk != null && atk.WasPressedThisFrame()) || (mouse != null && mouse.leftButton.wasPressedThisFrame);
                if (attackPressed)
                {
                    SwitchToBehaviourState(MountedRam);
                    return;
                }
                if (Pressed("Jump", Key.Space))
                {
                    // jumpSpeed keeps the current ride speed. A leap needs more than LeapMinSpeed
                    // scaled; anything slower, including reversing, is a standing jump.
                    jumpSpeed = rideSpeed;
                    SwitchToBehaviourState(rideSpeed > Plugin.Cfg.LeapMinSpeed.Value * Plugin.Scale ? MountedLeap : MountedJump);
                    return;
                }
            }

            // movement (InputActions with a WASD keyboard fallback)
            Vector2 mv = Vector2.zero;
            // The action's value is read first, and keyboard keys that are held override each
            // axis.
            var mvAction = act("Move");
            if (mvAction != null) mv = mvAction.ReadValue<Vector2>();
            var kb = Keyboard.current;
            if (kb != null)
            {
                if (kb.wKey.isPressed) mv.y = 1f; else if (kb.sKey.isPressed) mv.y = -1f;
                if (kb.dKey.isPressed) mv.x = 1f; else if (kb.aKey.isPressed) mv.x = -1f;
            }
            var sprint = act("Sprint");
            bool sprintHeld = (sprint != null && sprint.IsPressed()) || (kb != null && kb.leftShiftKey.isPressed);
            // Forward speed scales with stick deflection and sprint chooses the run speed, while
            // reverse is a fixed 1.2. Speed rises at 6 per second and falls at 9. For example,
            // reaching a walk speed of 5 takes about 0.83 s and stopping from it about 0.56 s.
            float target = mv.y > 0.1f ? (sprintHeld ? Plugin.Cfg.RideRunSpeed.Value : Plugin.Cfg.RideWalkSpeed.Value) * mv.y
                                       : (mv.y < -0.1f ? -1.2f : 0f);
            rideSpeed = Mathf.MoveTowards(rideSpeed, target, (target > rideSpeed ? 6f : 9f) * Time.deltaTime);

            // Turning slows by 30% above 4 units/s. A turn that would push a probe into geometry
            // is undone, but a moose that is already stuck may still turn to get free.
            float turn = mv.x * Plugin.Cfg.RideTurnSpeed.Value * (Mathf.Abs(rideSpeed) > 4f ? 0.7f : 1f);
            if (Mathf.Abs(turn) > 0.01f)
            {
                bool wasIn = Overlapping();
                Quaternion keep = transform.rotation;
                transform.Rotate(0f, turn * Time.deltaTime, 0f, Space.World);
                if (!wasIn && Overlapping()) transform.rotation = keep;
            }

            // Makes sure the agent is enabled and warped onto the navmesh within 5 units. A
            // blocked step stops the ride, a step on the navmesh goes through the agent, and
            // otherwise the transform moves directly.
            if (!agent.enabled) agent.enabled = true;
            if (!agent.isOnNavMesh && NavMesh.SamplePosition(transform.position, out var hit, 5f, -1)) agent.Warp(hit.position);
            if (Mathf.Abs(rideSpeed) > 0.01f)
            {
                Vector3 step = transform.forward * rideSpeed * Time.deltaTime;
                if (Blocked(step.normalized, step.magnitude)) { rideSpeed = 0f; }
                else if (agent.isOnNavMesh) agent.Move(step);
                else transform.position += step;
            }
        }

        // ----- Collision queries ------------------------------------------------
        static int WallMask => StartOfRound.Instance != null ? StartOfRound.Instance.collidersAndRoomMaskAndDefault : ~0;

        bool IsOwnCollider(Collider c)
        {
            // Only level geometry should block the moose, so its own parts, players, grabbable
            // items and enemy colliders are all ignored, as is a null collider.
            if (c == null) return true;
            if (c.transform.IsChildOf(transform)) return true;
            // skip players, held/dropped scrap and other enemies
            if (c.GetComponentInParent<PlayerControllerB>() != null) return true;
            if (c.GetComponentInParent<GrabbableObject>() != null) return true;
            if (c.GetComponentInParent<EnemyAICollisionDetect>() != null) return true;
            return false;
        }

        /// <summary>
        /// Sample points covering the chest, neck and antler tips (front) or the hips (rear),
        /// lifted by `lift`.
        /// </summary>
        Vector3[] Probes(bool front, float lift)
        {
            // Four front probes and one rear probe, all scaled; lift raises every start point,
            // which jumps use to test at the height they are about to reach.
            Vector3 c = transform.position + Vector3.up * lift, f = transform.forward, u = Vector3.up, r = transform.right;
            if (front)
            {
                return new[] {
                    c + (f*1.55f + u*1.25f) * Plugin.Scale,                 // chest
                    c + (f*1.85f + u*2.25f) * Plugin.Scale,                 // neck
                    c + (f*1.75f + u*2.6f + r*0.6f) * Plugin.Scale,          // antler tip L
                    c + (f*1.75f + u*2.6f - r*0.6f) * Plugin.Scale,          // antler tip R
                };
            }
            return new[] {
                c + (-f*1.25f + u*1.25f) * Plugin.Scale,                    // hips
            };
        }

        /// <summary>True if the moose would hit something moving along `dir` for `dist`.</summary>
        bool Blocked(Vector3 dir, float dist, float lift = 0f)
        {
            // The probe set follows the direction of motion. Each probe sweeps a sphere of radius
            // 0.42 scaled for the step plus a 0.15 margin.
            if (dist <= 0f) return false;
            bool front = Vector3.Dot(dir, transform.forward) >= 0f;
            float r = 0.42f * Plugin.Scale;
            foreach (var start in Probes(front, lift))
            {
                var hits = Physics.SphereCastAll(start, r, dir, dist + 0.15f * Plugin.Scale, WallMask, QueryTriggerInteraction.Ignore);
                for (int i = 0; i < hits.Length; i++)
                {
                    var h = hits[i];
                    if (IsOwnCollider(h.collider)) continue;
                    // Surfaces whose normal rises more than 0.6, steeper than flat by under about
                    // 53 degrees, count as walkable.
                    if (h.normal.y > 0.6f) continue;   // ground / ramp
                    // SphereCastAll reports colliders that already overlap at the start with a
                    // zero distance and a zero point. Those are skipped here, and Overlapping
                    // handles them.
                    if (h.distance <= 0f && h.point == Vector3.zero) continue;
                    return true;
                }
            }
            return false;
        }

        /// <summary>True if any probe (front + rear) overlaps level geometry right now.</summary>
        bool Overlapping(float lift = 0f)
        {
            // Tests the front and rear probes for current overlap. With Scale 1, a collider whose
            // nearest point is more than 0.252 below a probe counts as ground.
            float r = 0.42f * Plugin.Scale;
            foreach (bool front in new[] { true, false })
            foreach (var p in Probes(front, lift))
            foreach (var col in Physics.OverlapSphere(p, r, WallMask, QueryTriggerInteraction.Ignore))
            {
                if (IsOwnCollider(col))
                    continue;
                // A collider whose closest point lies well below the probe is ground underneath,
                // not a wall to block against.
                if (col.ClosestPoint(p).y < p.y - r * 0.6f)
                    continue;
                return true;
            }
            return false;
        }

        // ----- Jumps --------------------------------------------------------------
        // Vertical offset above the ground during the jump animation. Phase-based, with soft edges.
        float LiftAt(bool leap, float t)
        {
            // The lift runs only inside the clip's airborne window (0.15–0.86 s for a leap,
            // 0.64–1.17 s for a jump) and follows 4p(1−p). For example, a jump with Scale 1 and
            // JumpHeight 1 peaks at 0.55 at t = 0.905.
            float start = leap ? 0.15f : 0.64f, end = leap ? 0.86f : 1.17f;
            if (t <= start || t >= end) return 0f;
            float p = (t - start) / (end - start);
            float peak = (leap ? 1.15f : 0.55f) * Plugin.Scale * Plugin.Cfg.JumpHeight.Value;
            if (leap)
                // Leap height scales with the speed carried into it.
                peak *= Mathf.Clamp(Mathf.Max(jumpSpeed, 1f) / Plugin.Cfg.RideRunSpeed.Value, 0.6f, 1.2f);
            return peak * 4f * p * (1f - p);   // 0 at the edges, 1 at the phase centre
        }

        void BeginJump(bool leap)
        {
            // Records the take-off point, heading and height, then turns the agent off so the
            // transform can leave the navmesh. DoAIInterval skips airborne states while it is off.
            jumpStart = transform.position;
            jumpForward = transform.forward; jumpForward.y = 0; jumpForward.Normalize();
            jumpDistanceDone = 0f;
            lastTravel = 0f;
            jumpBaseY = transform.position.y;
            moveTowardsDestination = false;
            if (agent.enabled && agent.isOnNavMesh) agent.ResetPath();
            agent.enabled = false;
            jumpAgentRestored = false;
        }

        void OwnerJumpUpdate(bool leap)
        {
            // Runs on the owner once per frame in the air. It steers the heading, works out the
            // horizontal travel, stops it against walls, follows the ground below and adds lift,
            // and at clip end lands the moose back on the navmesh.
            float t = stateTimer;
            float len = MooseAssets.ClipLength(leap ? "Leap" : "Jump");
            float dt = Time.deltaTime;

            Vector2 mv = Vector2.zero;
            if (IsRiddenByLocal)
            {
                var mvAction = act("Move");
                if (mvAction != null) mv = mvAction.ReadValue<Vector2>();
                var kb = Keyboard.current;
                if (kb != null)
                {
                    // In the air only forward and turning are read from the keyboard; A and D
                    // steer at AirSteer degrees per second.
                    if (kb.wKey.isPressed) mv.y = 1f;
                    if (kb.dKey.isPressed) mv.x = 1f; else if (kb.aKey.isPressed) mv.x = -1f;
                }
                float turn = mv.x * Plugin.Cfg.AirSteer.Value * dt;
                jumpForward = Quaternion.Euler(0, turn, 0) * jumpForward;
                transform.rotation = Quaternion.LookRotation(jumpForward);
            }

            float travel;
            if (leap)
            {
                // The leap starts at the speed the rider carries, boosted, and eases back
                // toward that speed near the landing.
                float inBlend = t < 0.85f ? 1f : Mathf.Clamp01(1f - (t - 0.85f) / 0.35f);
                // The leap speed is the boosted carried speed and blends back to the carried speed
                // between 0.85 and 1.2 s; at 1.025 s the blend is halfway.
                float speed = Mathf.Max(jumpSpeed, Plugin.Cfg.LeapMinSpeed.Value * Plugin.Scale) * Plugin.Cfg.LeapBoost.Value;
                speed = Mathf.Lerp(Mathf.Max(jumpSpeed, 1f), speed, inBlend);
                travel = speed * dt;
                // keep the full airtime even when travelling slowly
                if (anim != null && anim["Leap"] != null) anim["Leap"].speed = 1f;
            }
            else
            {
                // Authored horizontal travel along the animation, plus the carried speed
                // (and a push when moving forward) mid-jump.
                float atTotal = MooseAssets.JumpTravelAt(t) * Plugin.Scale * Plugin.Cfg.JumpDistance.Value;
                travel = Mathf.Max(0f, atTotal - lastTravel);
                lastTravel = atTotal;
                if (t > 0.55f && t < 1.25f)
                    travel += (Mathf.Max(0f, jumpSpeed) + (mv.y > 0.1f ? 1.5f * Plugin.Scale : 0f)) * dt;
            }

            int mask = StartOfRound.Instance.collidersAndRoomMaskAndDefault;
            float lift = LiftAt(leap, t);
            if (travel > 0f)
            {
                // The lift argument moves the probes from the current height to jumpBaseY plus
                // lift, the height the moose is about to take.
                if (Blocked(jumpForward, travel, -transform.position.y + jumpBaseY + lift))
                    travel = 0f;   // stop against walls
            }
            jumpDistanceDone += travel;
            Vector3 np = transform.position + jumpForward * travel;
            // ground height under the new position, without picking up our own colliders
            float ground = jumpBaseY;
            bool any = false;
            Vector3 rayFrom = new Vector3(np.x, jumpBaseY + 6f * Plugin.Scale, np.z);
            // Casts down from 6 scaled units above the base height and keeps the highest hit that
            // is not the moose's own. With no hit, the ground stays at the base height.
            foreach (var hit in Physics.RaycastAll(rayFrom, Vector3.down, 20f * Plugin.Scale, mask, QueryTriggerInteraction.Ignore))
            {
                if (IsOwnCollider(hit.collider)) continue;
                if (any && hit.point.y <= ground) continue;
                ground = hit.point.y; any = true;
            }
            // Ease the base height toward the ground (slower while lifted) and add the lift on top.
            jumpBaseY = Mathf.Lerp(jumpBaseY, ground, Mathf.Clamp01(Time.deltaTime * (lift > 0f ? 4f : 12f)));
            // The moose is never placed below the ground found under the new point.
            np.y = Mathf.Max(jumpBaseY + lift, ground);
            transform.position = np;

            // At the end of the clip the agent is re-enabled and warped to the navmesh within 4
            // scaled units, or back to the take-off point if there is none. A leap carries its
            // speed into the ride.
            if (t >= len && !jumpAgentRestored)
            {
                jumpAgentRestored = true;
                Vector3 landing = NavMesh.SamplePosition(transform.position, out var nh, 4f * Plugin.Scale, -1) ? nh.position : jumpStart;
                agent.enabled = true;
                agent.Warp(landing);
                if (leap) rideSpeed = jumpSpeed;   // land at ride speed, then the rider keeps control
                if (Plugin.Cfg.Debug.Value) Plugin.Log.LogInfo((leap ? "Leap" : "Jump") + " covered " + jumpDistanceDone.ToString("F1") + " m");
                SwitchToBehaviourState(Mounted);
            }
        }

        // ----- Damage ----------------------------------------------------------
        public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
        {
            // The base handler runs before anything else; hits from the moose's own rider then do
            // no damage here.
            base.HitEnemy(force, playerWhoHit, playHitSFX, hitID);
            if (isEnemyDead) return;
            if (playerWhoHit != null && playerWhoHit == Rider) return;

            // enemyHP is counted down locally. Only the owner kills the moose, and every client
            // plays the pain voice.
            enemyHP -= force;
            if (enemyHP > 0) Voice("pain", 1f);
            if (enemyHP <= 0)
            {
                if (IsOwner) KillEnemyOnOwnerClient();
            }
            else
            {
                // With PermanentAggro on, every hit enrages the moose. Otherwise the owner turns
                // an untamed moose that is wandering or charging onto the attacker, and a tamed
                // moose just takes the damage.
                if (Plugin.Cfg.PermanentAggro.Value) Enrage(playerWhoHit);
                else if (IsOwner && !tamed && playerWhoHit != null)
                {
                    int st = currentBehaviourStateIndex;
                    if (st == Wander || st == Charge)
                    {
                        targetPlayer = playerWhoHit;
                        chargeTime = 0f;
                        if (st != Charge) SwitchToBehaviourState(Charge);
                    }
                }
            }
        }

        void Enrage(PlayerControllerB attacker)
        {
            // Enraging is permanent and breaks the taming; the bellow plays only the first time.
            bool first = !enraged;
            enraged = true;
            tamed = false;
            tamerClientId = ulong.MaxValue;
            if (first) { Plugin.Log.LogInfo("The moose is furious now" + (attacker != null ? " (hit by " + attacker.playerUsername + ")" : "")); Voice("bellow", 1f, 0.03f); }

            // Every client ejects its own rider; only the owner picks a target and a state.
            if (IsRiddenByLocal || localRider != null) ForceDismountLocal();
            if (!IsOwner) return;

            // A living attacker is preferred, then any still-valid current target, then the
            // nearest player without a sight check.
            if (attacker != null && attacker.isPlayerControlled && !attacker.isPlayerDead)
                targetPlayer = attacker;
            else if (!ValidTarget(targetPlayer, 999f))
                targetPlayer = NearestTarget(Plugin.Cfg.EnragedRange.Value * Plugin.Scale, false);
            chargeTime = 0f;
            ramsThisChase = 0;
            int st = currentBehaviourStateIndex;
            // Leaving a jump this way skips OwnerJumpUpdate's landing, and DoAIInterval returns
            // while the agent is off, so the agent is restored here.
            if (Airborne(st) && !agent.enabled)
            {
                // Re-enable the agent and snap it to the navmesh where the moose is.
                agent.enabled = true;
                if (NavMesh.SamplePosition(transform.position, out var nh, 4f * Plugin.Scale, -1)) agent.Warp(nh.position);
            }
            if (st != Charge && st != Ram) SwitchToBehaviourState(targetPlayer != null ? Charge : Wander);
        }

        public override void KillEnemy(bool destroy = false)
        {
            // The rider is ejected before base.KillEnemy so that the seat is released, then
            // animation stops and the trigger is disabled; a body that is not destroyed tips over.
            if (IsRiddenByLocal || localRider != null) ForceDismountLocal();
            base.KillEnemy(destroy);
            if (anim != null) anim.Stop();
            Voice("bellow_death", 1f, 0.03f);
            if (mountTrigger != null) mountTrigger.interactable = false;
            if (!destroy && modelRoot != null) StartCoroutine(FallOver());
        }

        IEnumerator FallOver()
        {
            // tip the carcass over onto its side
            float t = 0f;
            var a = modelRoot.localRotation;
            var b = Quaternion.Euler(0f, 0f, 88f) * a;
            var pa = modelRoot.localPosition;
            var pb = pa + new Vector3(0.9f, -0.35f, 0f) * Plugin.Scale;
            while (t < 1f)
            {
                t += Time.deltaTime / 0.9f;
                float e = t * t;
                modelRoot.localRotation = Quaternion.Slerp(a, b, e);
                modelRoot.localPosition = Vector3.Lerp(pa, pb, e);
                yield return null;
            }
            Sfx("land", 1f, 0.03f);
        }

        // ----- Audio ------------------------------------------------------------
        static float S => Plugin.Scale;

        void Sfx(string clip, float vol, float pitchVar = 0.08f) { PlayOn(creatureSFX, clip, vol, pitchVar); }
        void Voice(string clip, float vol, float pitchVar = 0.06f) { PlayOn(creatureVoice, clip, vol, pitchVar); }

        void PlayOn(AudioSource src, string clip, float vol, float pitchVar)
        {
            // Plays nothing without a source, a clip or positive volume. Pitch is divided by
            // Lerp(1, S, 0.35), so at S = 2 it drops to about 1/1.35.
            if (src == null) return;
            var ac = MooseAssets.Sound(clip);
            if (ac == null) return;
            float v = vol * Plugin.Cfg.Volume.Value;
            if (v <= 0f) return;
            // larger moose sound deeper
            src.pitch = Random.Range(1f - pitchVar, 1f + pitchVar) / Mathf.Lerp(1f, S, 0.35f);
            src.PlayOneShot(ac, v);
        }

        // stateTimer starts at 0 every state change, so it doubles as "seconds into the current animation".
        bool At(float t) { return prevStateTimer < t && stateTimer >= t; }

        // Route the creature sources through the local player's audio mixer group and
        // widen their range with size.
        void SetupAudio()
        {
            // Takes the mixer group from the local player's movement audio, or from item audio as
            // a fallback. maxDistance grows by Lerp(1, S, 0.5), which is 1.5 times at S = 2, and
            // this applies once since it runs only from Start.
            AudioSource src = null;
            var pc = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
            if (pc != null) src = pc.movementAudio != null ? pc.movementAudio : pc.itemAudio;
            foreach (var s in new[] { creatureSFX, creatureVoice })
            {
                if (s == null) continue;
                if (src != null && src.outputAudioMixerGroup != null) s.outputAudioMixerGroup = src.outputAudioMixerGroup;
                s.maxDistance *= Mathf.Lerp(1f, S, 0.5f);
            }
            // The first idle sound comes 3–10 s after setup.
            nextIdleSound = Time.time + Random.Range(3f, 10f);
        }

        void UpdateSounds()
        {
            int st = currentBehaviourStateIndex;

            // Hoof steps synchronised to the walk cycle (4 per Walk cycle)
            if (anim != null && (currentClip == "Walk" || currentClip == "Trot") && anim[currentClip] != null && anim.IsPlaying(currentClip))
            {
                // The phase is wrapped into [0, 1). On a clip change the last phase is set to the
                // current one, so no burst of steps plays.
                float ph = anim[currentClip].normalizedTime % 1f; if (ph < 0) ph += 1f;
                if (lastStepClip != currentClip) { lastStepClip = currentClip; lastStepPhase = ph; }
                bool isTrot = currentClip == "Trot";
                float[] marks = isTrot ? new[] { 0f, 0.5f } : new[] { 0f, 0.25f, 0.5f, 0.75f };
                foreach (float m in marks)
                {
                    // A mark counts as crossed between the last and the current phase, wrapping
                    // past 1. For example, going from 0.9 to 0.05 crosses mark 0; only Walk plays
                    // hoof sounds.
                    bool crossed = ph >= lastStepPhase ? (lastStepPhase < m && m <= ph) : (m > lastStepPhase || m <= ph);
                    if (crossed && !isTrot)
                        Sfx("hoof", 0.55f, 0.12f);
                }
                lastStepPhase = ph;
            }
            else lastStepClip = null;

            UpdateRunLoop();

            switch (st)
            {
                // At fires on the one frame that stateTimer passes the given time, so these cues
                // land at fixed seconds into each state.
                case Charge:
                    // Coming out of a ram: grunt. A fresh charge: angry snort, then a bellow.
                    if (At(0.02f)) Voice(lastStateBeforeCharge == Ram ? "grunt" : "snort_angry", 1.0f);
                    if (lastStateBeforeCharge != Ram && At(0.70f)) Voice("bellow", 1.0f, 0.04f);
                    break;
                case Ram:
                case MountedRam:
                    if (At(0.50f)) Sfx("rec_ram", 1.0f, 0.04f);   // ram exhale on the impact frame
                    break;
                case MountedJump:
                    if (At(0.52f)) Sfx("rec_jump", 1.0f, 0.04f);   // jump effort
                    break;
                case MountedLeap:
                    if (At(0.06f)) Sfx("rec_jump", 1.0f, 0.04f);   // leap launch
                    break;
                case Mounted:
                    // The mount grunt and snort play only on a fresh mount, not after a ram or a
                    // jump.
                    if (At(0.05f) && lastStateBeforeMount != MountedRam && !Airborne(lastStateBeforeMount)) Voice("grunt", 0.9f);
                    if (At(0.60f) && lastStateBeforeMount != MountedRam && !Airborne(lastStateBeforeMount)) Voice("snort", 0.7f);
                    break;
            }

            // Ambient idle sounds while calm (wander / tamed / mounted)
            if (st == Wander || st == Tamed || st == Mounted)
            {
                if (Time.time > nextIdleSound)
                {
                    // Picks a snort 50% of the time, a grunt 28% and a breath 22%, then waits 7–18
                    // s before the next.
                    float r = Random.value;
                    if (r < 0.5f) Voice("snort", 0.6f);
                    else if (r < 0.78f) Voice("grunt", 0.7f);
                    else Voice("breath", 0.8f);
                    nextIdleSound = Time.time + Random.Range(7f, 18f);
                }
            }
        }

        // Dedicated looping source for the running sound. Fades and pitches with the trot speed.
        void UpdateRunLoop()
        {
            // Built lazily from creatureSFX's spatial settings and mixer group, with doppler off;
            // it is skipped until both creatureSFX and the clip are present.
            if (runSrc == null)
            {
                if (creatureSFX == null) return;
                AudioClip rc = MooseAssets.Sound("rec_run");
                if (rc == null) return;
                runSrc = gameObject.AddComponent<AudioSource>();
                runSrc.clip = rc;
                runSrc.loop = true;
                runSrc.playOnAwake = false;
                runSrc.volume = 0f;
                runSrc.spatialBlend = creatureSFX.spatialBlend;
                runSrc.dopplerLevel = 0f;
                runSrc.rolloffMode = creatureSFX.rolloffMode;
                runSrc.minDistance = creatureSFX.minDistance;
                runSrc.maxDistance = creatureSFX.maxDistance;
                runSrc.outputAudioMixerGroup = creatureSFX.outputAudioMixerGroup;
            }
            bool running = !isEnemyDead && anim != null && currentClip == "Trot" && anim["Trot"] != null && anim.IsPlaying("Trot");
            float want = running ? 0.9f * Plugin.Cfg.Volume.Value : 0f;
            // Fades in at 4 per second and out at 2.5 per second, and stops only once silent, so
            // it trails off after the trot ends.
            runSrc.volume = Mathf.MoveTowards(runSrc.volume, want, Time.deltaTime * (running ? 4f : 2.5f));
            if (running)
            {
                // pitch follows the trot speed, lower for larger moose
                float spd = anim["Trot"].speed;
                // Pitch moves 30% of the way toward the trot playback speed, is clamped to
                // 0.9–1.25 and is lowered for a larger moose.
                runSrc.pitch = Mathf.Clamp(Mathf.Lerp(1f, spd, 0.3f), 0.9f, 1.25f) / Mathf.Lerp(1f, S, 0.35f);
                // Starts at a random point in the first 90% of the clip, so each new run does not
                // begin at the clip's start.
                if (!runSrc.isPlaying) { runSrc.time = Random.Range(0f, runSrc.clip.length * 0.9f); runSrc.Play(); }
            }
            else if (runSrc.isPlaying && runSrc.volume <= 0f)
            {
                runSrc.Stop();
            }
        }

        /// <summary>
        /// Left empty without calling the base, so the base daytime-leave handling does not run for
        /// the moose; CheckOrbitDespawn removes it instead.
        /// </summary>
        public override void DaytimeEnemyLeave() { }
    }
}
