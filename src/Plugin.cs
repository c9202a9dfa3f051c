/*
 * Registers a rideable outdoor enemy when the plugin starts. Awake reads the settings into
 * ConfigValues, loads the model and sound assets, builds a network prefab in BuildPrefab and hands
 * its EnemyType to LethalLib in RegisterEnemy. BuildPrefab hangs the model, two audio sources, a
 * navigation agent, an eye anchor, trigger hitboxes, a rider seat, a mount interaction and a scan
 * label off one root, then wires them all into a MooseAI component. It also stores the EnemyType
 * in a static field, and RegisterEnemy reads that field, so the two calls must run in this order.
 * Every size and offset is multiplied once by the clamped Scale, so changing the size needs a new
 * load.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using LethalLib.Modules;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;

namespace LethalMoose
{
    /// <summary>
    /// The hard dependency makes BepInEx load LethalLib first, because NetworkPrefabs and Enemies
    /// are used from Awake.
    /// </summary>
    [BepInPlugin(GUID, NAME, VERSION)]
    [BepInDependency("evaisa.lethallib", BepInDependency.DependencyFlags.HardDependency)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// BepInEx identifies the plugin by this value and names its config file after it, so
        /// changing it makes the plugin start from a fresh config file.
        /// </summary>
        public const string GUID = "lethalmoose.bullmoose";
        public const string NAME = "LethalMoose";
        public const string VERSION = "1.4.0";

        /// <summary>
        /// Set at the very start of Awake so that every later step, including InitUnityEvents
        /// warnings, has a logger to write to.
        /// </summary>
        internal static ManualLogSource Log;
        /// <summary>
        /// Must exist before BuildPrefab, because the Scale property and the agent, health and
        /// spawn settings all read from it.
        /// </summary>
        internal static ConfigValues Cfg;
        /// <summary>
        /// Written by BuildPrefab and read by RegisterEnemy; it stays null if building fails.
        /// </summary>
        internal static EnemyType enemyType;
        internal static TerminalNode infoNode;

        private void Awake()
        {
            // Logger is the instance logger BaseUnityPlugin provides; copying it into a static
            // lets static helpers log too.
            Log = Logger;
            Cfg = new ConfigValues(Config);
            try
            {
                // Model data has to be loaded before BuildPrefab calls MooseAssets.BuildModel.
                MooseAssets.Load();
                // Sound errors are caught on their own, so the enemy is still built and registered
                // without sounds instead of being lost entirely.
                try { MooseAssets.LoadSounds(); }
                catch (Exception e) { Log.LogError("Sounds failed to load: " + e); }
                GameObject prefab = BuildPrefab();
                RegisterEnemy(prefab);
                // The helper object lives apart from any scene: DontDestroyOnLoad keeps it alive
                // across moon loads, and HideAndDontSave keeps it out of the hierarchy and out of
                // saved scenes.
                GameObject dbg = new GameObject("LethalMooseHelper");
                UnityEngine.Object.DontDestroyOnLoad(dbg);
                dbg.hideFlags = HideFlags.HideAndDontSave;
                dbg.AddComponent<MooseDebugSpawner>();
                Log.LogInfo("LethalMoose " + VERSION + " loaded: bull moose registered (" + MooseAssets.clips.Count + " animations).");
            }
            catch (Exception e)
            {
                // Any failure in assets, prefab or registration ends up here, so the game keeps
                // running without the enemy instead of the plugin crashing.
                Log.LogError("LethalMoose failed to load: " + e);
            }
        }

        /// <summary>
        /// Clamped so that extreme config values can't give a degenerate model. For example, 5
        /// becomes 3 and 0.2 becomes 0.5, while the default 1.4 passes through unchanged.
        /// </summary>
        internal static float Scale
        {
            get { return Mathf.Clamp(Cfg.Scale.Value, 0.5f, 3f); }
        }

        /// <summary>
        /// Holds only a starting value until BuildPrefab replaces it with the looked-up layer.
        /// AddHitbox reads this field, so the lookup must happen before any hitbox is added.
        /// </summary>
        internal static int EnemiesLayer = 19;

        static int Layer(string name, int fallback)
        {
            // NameToLayer returns -1 for a layer name the project doesn't define, and the fallback
            // index is used in that case.
            int l = LayerMask.NameToLayer(name);
            return l >= 0 ? l : fallback;
        }

        /// <summary>
        /// Walks the whole child tree depth-first, so every bone and mesh under the model ends up
        /// on the same layer.
        /// </summary>
        static void SetLayerRecursive(GameObject go, int layer)
        {
            go.layer = layer;
            foreach (Transform child in go.transform)
                SetLayerRecursive(child.gameObject, layer);
        }

        private GameObject BuildPrefab()
        {
            // This must come before the AddHitbox calls, because they read EnemiesLayer.
            EnemiesLayer = Layer("Enemies", 19);
            int interactLayer = Layer("InteractableObject", 9);
            int scanLayer = Layer("ScanNode", 22);

            // LethalLib creates the root as a network prefab, so it can be spawned over Unity
            // Netcode.
            GameObject prefab = NetworkPrefabs.CreateNetworkPrefab("BullMoose");
            prefab.name = "BullMoose";

            Transform[] bones;
            SkinnedMeshRenderer body;
            // Returns the model's Animation and, through the out parameters, the body mesh and the
            // bone array that BoneIndex indexes into.
            Animation anim = MooseAssets.BuildModel(prefab.transform, out body, out bones);
            float scale = Scale;
            // Only the model child is scaled. Colliders, the agent and the anchors get Scale
            // multiplied into their own numbers below instead.
            anim.transform.localScale = Vector3.one * scale;
            SetLayerRecursive(anim.gameObject, EnemiesLayer);

            // Looks up a bone by name. When BoneIndex reports -1, it falls back to the prefab
            // root, so a missing bone gives a static anchor rather than an exception.
            Func<string, Transform> Bone = n =>
            {
                int i = MooseAssets.BoneIndex(n);
                return i >= 0 ? bones[i] : prefab.transform;
            };

            AudioSource sfx = prefab.AddComponent<AudioSource>(); // footsteps, movement, chuff
            // With spatialBlend 1 the source is fully 3D. Linear rolloff makes it silent beyond
            // maxDistance, so this source fades out at 38 units.
            sfx.spatialBlend = 1f;
            sfx.playOnAwake = false;
            sfx.dopplerLevel = 0f;
            sfx.rolloffMode = AudioRolloffMode.Linear;
            sfx.minDistance = 2f;
            sfx.maxDistance = 38f;

            // A second source lets voice lines play without cutting off movement sounds. Its range
            // of 60 units reaches further than the sfx source.
            AudioSource voice = prefab.AddComponent<AudioSource>(); // bellows, roars, snorts
            voice.spatialBlend = 1f;
            voice.playOnAwake = false;
            voice.dopplerLevel = 0f;
            voice.rolloffMode = AudioRolloffMode.Linear;
            voice.minDistance = 3f;
            voice.maxDistance = 60f;

            // ---- NavMeshAgent ----
            NavMeshAgent agent = prefab.AddComponent<NavMeshAgent>();
            // At the default Scale of 1.4, the agent gets a radius of 1.26 and a height of 3.36.
            agent.radius = 0.9f * scale;
            agent.height = 2.4f * scale;
            agent.baseOffset = 0f;
            // This is only the starting speed; the value written here is the configured wander
            // speed.
            agent.speed = Cfg.WanderSpeed.Value;
            agent.acceleration = 12f;
            agent.angularSpeed = 220f;
            agent.obstacleAvoidanceType = ObstacleAvoidanceType.LowQualityObstacleAvoidance;
            agent.autoTraverseOffMeshLink = true;

            // ---- eye anchor, carried by the head bone ----
            Transform eye = new GameObject("Eye").transform;
            // The anchor is parented with worldPositionStays false, then placed in world space
            // through the root's TransformPoint. This puts it at a fixed offset from the root (0,
            // 2.87, 2.45 at Scale 1.4), after which it moves with the head bone.
            eye.SetParent(Bone("Head"), false);
            eye.position = prefab.transform.TransformPoint(new Vector3(0f, 2.05f, 1.75f) * scale);
            eye.rotation = prefab.transform.rotation;

            // ---- hitboxes (EnemyAICollisionDetect forwards HitEnemy to MooseAI) ----
            AddHitbox(prefab, "BodyHitbox", new Vector3(0f, 1.45f, 0.35f) * scale, new Vector3(1f, 1.5f, 2.9f) * scale);
            AddHitbox(prefab, "HeadHitbox", new Vector3(0f, 2.1f, 1.7f) * scale, new Vector3(1.5f, 0.9f, 0.9f) * scale);

            // ---- seat: where the rider goes, right behind the antlers ----
            Transform seat = new GameObject("Seat").transform;
            // The seat is parented to the root and not to a bone, so it moves with the body as a
            // whole and not with the animation.
            seat.SetParent(prefab.transform, false);
            seat.localPosition = new Vector3(0f, 1.55f, 0.45f) * scale;

            // ---- mount trigger ----
            GameObject trig = new GameObject("MountTrigger");
            trig.transform.SetParent(prefab.transform, false);
            trig.transform.localPosition = new Vector3(0f, 1.6f, 0.3f) * scale;
            // The trigger's layer and tag are set before the components are added. Assigning a tag
            // the project doesn't define throws, and that case is only logged.
            trig.layer = interactLayer;
            try { trig.tag = "InteractTrigger"; } catch (Exception e) { Log.LogWarning("Tag InteractTrigger: " + e.Message); }
            BoxCollider trigCol = trig.AddComponent<BoxCollider>();
            trigCol.isTrigger = true;
            trigCol.size = new Vector3(1.3f, 1.1f, 2.2f) * scale;
            InteractTrigger mount = trig.AddComponent<InteractTrigger>();
            // This must run before the trigger can be used, and before any listener is added to
            // its events.
            InitUnityEvents(mount);
            mount.hoverTip = "Mount moose : [E]";
            mount.disabledHoverTip = string.Empty;
            mount.interactable = true;
            mount.oneHandedItemAllowed = true;
            // With one-handed items allowed and two-handed ones not, a player carrying a
            // two-handed item can't mount.
            mount.twoHandedItemAllowed = false;
            mount.holdInteraction = false;
            mount.timeToHold = 0.3f;
            mount.timeToHoldSpeedMultiplier = 1f;
            mount.holdTip = string.Empty;
            mount.interactCooldown = false;
            mount.cooldownTime = 0.5f;
            mount.specialCharacterAnimation = true;
            mount.stopAnimationManually = true;
            mount.animationString = "SA_JumpInCar";
            mount.stopAnimationString = "SA_stopAnimation";
            mount.animationWaitTime = 0.5f;
            // The player is locked to the seat node and re-parented to the root, so the rider
            // moves and turns with the moose.
            mount.lockPlayerPosition = true;
            mount.playerPositionNode = seat;
            mount.overridePlayerParent = prefab.transform; // ride WITH the moving moose
            mount.setVehicleAnimation = true;
            mount.hidePlayerItem = false;
            mount.allowUseWhileInAnimation = false;
            mount.clampLooking = false;
            // The vertical and horizontal clamp values only apply when clampLooking is true, and
            // here it is false.
            mount.minVerticalClamp = -60f;
            mount.maxVerticalClamp = 60f;
            mount.horizontalClamp = 120f;

            // ---- scan node ----
            GameObject scan = new GameObject("ScanNode");
            scan.transform.SetParent(prefab.transform, false);
            scan.transform.localPosition = new Vector3(0f, 1.6f, 0.4f) * scale;
            scan.layer = scanLayer;
            // The scan collider is a small solid box and not a trigger, on the scan layer looked
            // up above.
            BoxCollider scanCol = scan.AddComponent<BoxCollider>();
            scanCol.size = Vector3.one * 0.5f;
            scanCol.isTrigger = false;
            ScanNodeProperties scanProps = scan.AddComponent<ScanNodeProperties>();
            scanProps.headerText = "Bull Moose";
            scanProps.subText = "Don't walk at it. Sneak up to ride it.";
            // The label is shown from 1 to 80 units away, and only with a clear line of sight.
            scanProps.maxRange = 80;
            scanProps.minRange = 1;
            scanProps.requiresLineOfSight = true;
            scanProps.nodeType = 1;
            scanProps.creatureScanID = -1;

            // ---- script ----
            MooseAI ai = prefab.AddComponent<MooseAI>();
            // Each reference MooseAI needs is assigned straight from the objects built above, so
            // the prefab holds no unset fields for these.
            ai.anim = anim;
            ai.modelRoot = anim.transform;
            ai.bodyRenderer = body;
            ai.seat = seat;
            ai.spineBone = Bone("Spine2");
            ai.mountTrigger = mount;
            ai.agent = agent;
            ai.eye = eye;
            ai.creatureSFX = sfx;
            ai.creatureVoice = voice;
            ai.skinnedMeshRenderers = new SkinnedMeshRenderer[] { body };
            // Only the body mesh is listed as a renderer. The empty MeshRenderer array stops later
            // code from meeting null there.
            ai.meshRenderers = new MeshRenderer[0];
            ai.AIIntervalTime = 0.2f;
            ai.updatePositionThreshold = 0.12f;
            ai.syncMovementSpeed = 0.15f;
            ai.enemyHP = Cfg.Health.Value;
            // One state entry is made per name in MooseAI.StateNames, in the same order, so a
            // state index matches its name. None of them uses an animator parameter.
            ai.enemyBehaviourStates = new EnemyBehaviourState[MooseAI.StateNames.Length];
            for (int i = 0; i < MooseAI.StateNames.Length; i++)
                ai.enemyBehaviourStates[i] = new EnemyBehaviourState { name = MooseAI.StateNames[i], parameterString = string.Empty, IsAnimTrigger = false };
            // This must come after MooseAI is added. Passing true also reaches inactive children,
            // so both hitboxes forward to this script.
            foreach (EnemyAICollisionDetect det in prefab.GetComponentsInChildren<EnemyAICollisionDetect>(true))
                det.mainScript = ai;

            // ---- type ----
            EnemyType et = ScriptableObject.CreateInstance<EnemyType>();
            et.name = "BullMoose";
            et.enemyName = "Bull Moose";
            et.enemyPrefab = prefab;
            // Both keyframes are 1, so the spawn weight is the same at any point on either curve;
            // the falloff curve is switched off anyway.
            et.probabilityCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
            et.numberSpawnedFalloff = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
            et.useNumberSpawnedFalloff = false;
            et.spawnInGroupsOf = 1;
            et.PowerLevel = Cfg.PowerLevel.Value;
            et.MaxCount = Cfg.MaxCount.Value;
            et.isOutsideEnemy = true;
            // Counted as a daytime enemy only when its daytime weight is above zero. With the
            // defaults of 30 and 8 it is counted as daytime.
            et.isDaytimeEnemy = Cfg.DaytimeRarity.Value > 0;
            et.normalizedTimeInDayToLeave = 2f;
            et.stunTimeMultiplier = 1f;
            et.doorSpeedMultiplier = 1f;
            et.stunGameDifficultyMultiplier = 0f;
            et.canBeStunned = true;
            et.canDie = true;
            et.canBeDestroyed = true;
            et.destroyOnDeath = false;
            et.canSeeThroughFog = false;
            et.disableAnimatorWhenFar = false;
            et.timeToPlayAudio = 0.5f;
            et.loudnessMultiplier = 1f;
            // The same instance goes to the AI and to the static field that RegisterEnemy uses.
            ai.enemyType = et;
            enemyType = et;

            return prefab;
        }

        private static void AddHitbox(GameObject go, string name, Vector3 center, Vector3 size)
        {
            GameObject hb = new GameObject(name);
            hb.transform.SetParent(go.transform, false);
            hb.layer = EnemiesLayer;
            // An undefined tag throws here; the exception is swallowed, and the hitbox keeps its
            // default tag.
            try { hb.tag = "Enemy"; } catch { }
            BoxCollider col = hb.AddComponent<BoxCollider>();
            // Hitboxes are triggers, so they don't push the player physically;
            // EnemyAICollisionDetect handles contact.
            col.isTrigger = true;
            col.center = center;
            col.size = size;
            EnemyAICollisionDetect det = hb.AddComponent<EnemyAICollisionDetect>();
            det.canCollideWithEnemies = true;
            det.onlyCollideWhenGrounded = false;
        }

        // InteractTrigger's UnityEvent fields are created by its inspector defaults; a
        // component added to a prefab keeps them null and InteractEvent() then throws
        // NullReferenceException on the first E press.
        private static void InitUnityEvents(Component c)
        {
            // GetFields on the concrete type returns public fields, including inherited ones, and
            // its own private fields. Private fields declared only in base classes are not
            // included.
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                // IsAssignableFrom also admits subclasses of UnityEventBase, so both plain and
                // typed event fields are filled.
                if (!typeof(UnityEventBase).IsAssignableFrom(f.FieldType)) continue;
                // Events that already exist are left alone, so any listeners they hold are kept.
                if (f.GetValue(c) != null) continue;
                // Activator needs a parameterless constructor. A field type without one is logged
                // and skipped, leaving that field null.
                try { f.SetValue(c, Activator.CreateInstance(f.FieldType)); }
                catch (Exception e) { Log.LogWarning("event " + f.Name + ": " + e.Message); }
            }
        }

        private void RegisterEnemy(GameObject prefab)
        {
            infoNode = ScriptableObject.CreateInstance<TerminalNode>();
            infoNode.name = "BullMooseFile";
            infoNode.creatureName = "Bull Moose";
            infoNode.clearPreviousText = true;
            // The node is built and its text is set before registration, so the same object can go
            // to either spawn pool.
            infoNode.maxCharactersToType = 35;
            infoNode.displayText =
                "BULL MOOSE\n\n" +
                "Sigurd's danger level: 50% (only when provoked)\n\n" +
                "Scientific name: Alces alces gigas\n\n" +
                "A huge deer of the northern woods that somehow ended up on company moons. " +
                "Bulls carry palm-shaped antlers up to 1.5 m across and weigh as much as a small car.\n\n" +
                "They graze peacefully and ignore crew members who keep their distance or creep around them. " +
                "But a bull sees anyone who WALKS OR RUNS straight at it as a rival, and it will lower its antlers " +
                "and charge. Ramming hits hard enough to throw a grown man.\n\n" +
                "Strange but true: a crew member who sneaks up (crouched) can climb on its back. A ridden bull " +
                "calms down for good and will follow its rider, carry them at a gallop, jump obstacles and ram other " +
                "creatures on command.\n\n";

            TerminalKeyword kw = ScriptableObject.CreateInstance<TerminalKeyword>();
            kw.name = "BullMooseKeyword";
            // The bestiary page opens when a player types this word in the terminal.
            kw.word = "moose";
            kw.isVerb = false;

            // A zero weight skips a pool. If both weights are 0, the enemy is registered with no
            // pool and gets no bestiary page.
            if (Cfg.DaytimeRarity.Value > 0)
                Enemies.RegisterEnemy(enemyType, Cfg.DaytimeRarity.Value, LethalLib.Modules.Levels.LevelTypes.All,
                    Enemies.SpawnType.Daytime, infoNode, kw);
            if (Cfg.OutsideRarity.Value > 0)
                Enemies.RegisterEnemy(enemyType, Cfg.OutsideRarity.Value, LethalLib.Modules.Levels.LevelTypes.All,
                    Enemies.SpawnType.Outside, Cfg.DaytimeRarity.Value > 0 ? null : infoNode, Cfg.DaytimeRarity.Value > 0 ? null : kw);
        }
    }

    /// <summary>
    /// Each BepInEx entry is bound once when the plugin loads; a missing key is written with its
    /// default, and an existing one is read back. Values that BuildPrefab reads, such as Scale,
    /// WanderSpeed, Health, MaxCount and PowerLevel, are fixed into the prefab. The other fields
    /// are ConfigEntry objects whose Value gives the current setting when it is read.
    /// </summary>
    internal class ConfigValues
    {
        public ConfigEntry<int> DaytimeRarity;
        public ConfigEntry<int> OutsideRarity;
        public ConfigEntry<int> MaxCount;
        public ConfigEntry<int> Health;
        public ConfigEntry<int> RamDamage;
        public ConfigEntry<int> MountedRamDamage;
        public ConfigEntry<float> PowerLevel;
        public ConfigEntry<float> WanderSpeed;
        public ConfigEntry<float> ChargeSpeed;
        public ConfigEntry<float> WalkAggroRange;
        public ConfigEntry<float> RunAggroRange;
        public ConfigEntry<float> ApproachSpeedThreshold;
        public ConfigEntry<float> RunSpeedThreshold;
        public ConfigEntry<float> RamStartDistance;
        public ConfigEntry<float> RamHitRadius;
        public ConfigEntry<float> RamKnockback;
        public ConfigEntry<float> LungeDistance;
        public ConfigEntry<float> RideWalkSpeed;
        public ConfigEntry<float> RideRunSpeed;
        public ConfigEntry<float> RideTurnSpeed;
        public ConfigEntry<float> RiderHeight;
        public ConfigEntry<float> Scale;
        public ConfigEntry<float> Volume;
        public ConfigEntry<float> LeapMinSpeed;
        public ConfigEntry<float> LeapBoost;
        public ConfigEntry<float> JumpDistance;
        public ConfigEntry<float> AirSteer;
        public ConfigEntry<float> EnragedRange;
        public ConfigEntry<float> JumpHeight;
        public ConfigEntry<bool> MountedRamHitsPlayers;
        public ConfigEntry<bool> Debug;
        public ConfigEntry<bool> PermanentAggro;
        public ConfigEntry<string> SpawnKey;

        public ConfigValues(ConfigFile c)
        {
            // The section and key strings, not the field names, decide where a value is stored.
            // Renaming a key makes a new entry with the default, and the user's old setting is
            // ignored.
            DaytimeRarity = c.Bind("Spawning", "DaytimeRarity", 30, "Spawn weight in the daytime outside spawn pool (like Manticoils). 0 = off.");
            OutsideRarity = c.Bind("Spawning", "OutsideRarity", 8, "Spawn weight in the night-time outside spawn pool. 0 = off.");
            MaxCount = c.Bind("Spawning", "MaxCount", 2, "Most moose at once on a moon.");
            PowerLevel = c.Bind("Spawning", "PowerLevel", 1f, "How much of the moon's enemy power budget one moose uses.");
            Health = c.Bind("Moose", "Health", 10, "Hit points (a shovel hit does 1).");
            Scale = c.Bind("Moose", "Scale", 1.4f, "Size of the moose. 1.4 matches real life next to LC players (who are 2.5 units tall): a bull's shoulder ends up a bit above a player's head. Needs a restart.");
            Volume = c.Bind("Moose", "SoundVolume", 1f, "Volume of the moose's sounds (0 = silent).");
            WanderSpeed = c.Bind("Moose", "WanderSpeed", 1.4f, "Walking speed when grazing / wandering (m/s).");
            ChargeSpeed = c.Bind("Aggression", "ChargeSpeed", 5.6f, "Speed when charging at a player (m/s).");
            WalkAggroRange = c.Bind("Aggression", "WalkAggroRange", 12f, "A player walking towards the moose closer than this makes it charge (m).");
            RunAggroRange = c.Bind("Aggression", "RunAggroRange", 22f, "A player running towards the moose closer than this makes it charge (m).");
            // The key differs from the field name, and "RunSpeed" also appears under Riding. These
            // don't clash, because BepInEx keys are unique per section.
            ApproachSpeedThreshold = c.Bind("Aggression", "ApproachSpeed", 1.2f,
                "How fast (m/s) a player must be closing in to count as walking at it. Crouched players are always ignored.");
            RunSpeedThreshold = c.Bind("Aggression", "RunSpeed", 6.5f, "Player speed (m/s) that counts as running (uses RunAggroRange).");
            RamStartDistance = c.Bind("Aggression", "RamStartDistance", 4.5f, "Distance at which a charging moose starts the ram (m).");
            RamHitRadius = c.Bind("Aggression", "RamHitRadius", 2.4f, "How close to the antlers a player must be to get hit (m).");
            RamDamage = c.Bind("Aggression", "RamDamage", 40, "Damage of a ram to a player (players have 100 HP).");
            RamKnockback = c.Bind("Aggression", "RamKnockback", 22f, "How hard a ram throws the player.");
            LungeDistance = c.Bind("Aggression", "LungeDistance", 1.4f, "Extra ground the moose covers while ramming (m).");
            RideWalkSpeed = c.Bind("Riding", "WalkSpeed", 2.6f, "Riding speed (m/s).");
            RideRunSpeed = c.Bind("Riding", "RunSpeed", 7.0f, "Riding speed while holding Sprint (m/s).");
            RideTurnSpeed = c.Bind("Riding", "TurnSpeed", 110f, "Turning speed with A/D (degrees per second).");
            RiderHeight = c.Bind("Riding", "RiderHeight", -0.25f, "Rider seat height relative to the moose's back (m). Lower if you float, raise if you sink in.");
            LeapMinSpeed = c.Bind("Riding", "LeapMinSpeed", 3.0f,
                "Jumping faster than this (m/s, before Scale) does a running leap instead of a standing jump.");
            LeapBoost = c.Bind("Riding", "LeapBoost", 1.2f,
                "A running leap flies at your running speed times this.");
            // The field is JumpDistance, but the key it is stored under is StandingJumpDistance.
            JumpDistance = c.Bind("Riding", "StandingJumpDistance", 1f,
                "Multiplier on the standing jump's own distance (2.6 m x Scale).");
            JumpHeight = c.Bind("Riding", "JumpHeight", 1f,
                "Multiplier on how high both jumps lift the moose (1 = a running leap peaks around 2.3 m at default Scale).");
            AirSteer = c.Bind("Riding", "AirSteering", 45f,
                "How fast you can turn with A/D in the air (degrees per second).");
            PermanentAggro = c.Bind("Aggression", "PermanentAggroWhenHit", true,
                "Hit by anything and the moose stays furious for good: charges the attacker, then anyone nearby, " +
                "can't be ridden any more, and throws its rider off.");
            EnragedRange = c.Bind("Aggression", "EnragedRange", 45f,
                "How far (m, before Scale) a furious moose looks for someone to charge.");
            MountedRamDamage = c.Bind("Riding", "MountedRamDamage", 3,
                "Damage a ridden moose's ram does to enemies (a shovel hit is 1).");
            MountedRamHitsPlayers = c.Bind("Riding", "MountedRamHitsPlayers", false, "Whether a ridden moose's ram also hurts other players.");
            Debug = c.Bind("Debug", "LogStates", false, "Log every moose state change.");
            // An empty string is how the description says to turn this off; the key is stored as
            // text.
            SpawnKey = c.Bind("Debug", "SpawnKey", "F8", "Host only: press this key on a moon to spawn a moose in front of you (for testing). Empty = off.");
        }
    }
}
