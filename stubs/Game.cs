// Stand-in for the game itself: its enemy base class and types, the round and network managers,
// the HUD, the interact trigger and the player controller, doing plainly what the plug-in relies on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public enum CauseOfDeath { Unknown, Bludgeoning, Gravity, Blast }

public class EnemyType : ScriptableObject
{
    public string enemyName;
    public GameObject enemyPrefab;
    public AnimationCurve probabilityCurve, numberSpawnedFalloff;
    public bool useNumberSpawnedFalloff, isOutsideEnemy, isDaytimeEnemy, canBeStunned, canDie, canBeDestroyed, destroyOnDeath, canSeeThroughFog, disableAnimatorWhenFar;
    public int spawnInGroupsOf = 1, MaxCount = 1;
    public float PowerLevel, normalizedTimeInDayToLeave, stunTimeMultiplier, doorSpeedMultiplier, stunGameDifficultyMultiplier, timeToPlayAudio, loudnessMultiplier;
    public AudioClip hitBodySFX, hitEnemyVoiceSFX;
}

public class EnemyBehaviourState
{
    public string name, parameterString;
    public bool IsAnimTrigger;
}

public class TerminalNode : ScriptableObject
{
    public string creatureName, displayText;
    public bool clearPreviousText;
    public int maxCharactersToType, creatureFileID = -1;
}

public class TerminalKeyword : ScriptableObject
{
    public string word;
    public bool isVerb;
}

public class ScanNodeProperties : MonoBehaviour
{
    public string headerText, subText;
    public int maxRange, minRange, nodeType, creatureScanID;
    public bool requiresLineOfSight;
}

public class GrabbableObject : MonoBehaviour { }

public class EnemyAICollisionDetect : MonoBehaviour
{
    public EnemyAI mainScript;
    public bool canCollideWithEnemies, onlyCollideWhenGrounded;
}

/// <summary>
/// The enemy base class: the owner runs DoAIInterval every AIIntervalTime and steers the agent to
/// destination; the networked calls (state, hits, death, ownership) take effect at once.
/// </summary>
public class EnemyAI : NetworkBehaviour
{
    public EnemyType enemyType;
    public NavMeshAgent agent;
    public AudioSource creatureSFX, creatureVoice;
    public Transform eye;
    public SkinnedMeshRenderer[] skinnedMeshRenderers;
    public MeshRenderer[] meshRenderers;
    public float AIIntervalTime = 0.2f, updatePositionThreshold = 1f, syncMovementSpeed = 0.22f, stunNormalizedTimer;
    public int enemyHP = 3, currentBehaviourStateIndex, previousBehaviourStateIndex;
    public EnemyBehaviourState[] enemyBehaviourStates;
    public EnemyBehaviourState currentBehaviourState;
    public bool isEnemyDead, moveTowardsDestination, movingTowardsTargetPlayer;
    public Vector3 destination;
    public PlayerControllerB targetPlayer;
    public GameObject[] allAINodes;
    public NetworkObject thisNetworkObject;
    float updateDestinationInterval;

    public virtual void Awake() { }

    public virtual void Start()
    {
        if (agent == null) agent = GetComponentsInChildren<NavMeshAgent>(true).FirstOrDefault();
        thisNetworkObject = GetComponent<NetworkObject>();
        if (RoundManager.Instance != null) allAINodes = RoundManager.Instance.outsideAINodes;
    }

    public virtual void Update()
    {
        if (isEnemyDead) return;
        if (stunNormalizedTimer > 0f) stunNormalizedTimer = Math.Max(0f, stunNormalizedTimer - Time.deltaTime);
        if (!IsOwner) return;
        updateDestinationInterval -= Time.deltaTime;
        if (updateDestinationInterval <= 0f)
        {
            updateDestinationInterval = AIIntervalTime;
            DoAIInterval();
        }
    }

    public virtual void DoAIInterval()
    {
        if (moveTowardsDestination && agent != null && agent.enabled && agent.isOnNavMesh) agent.SetDestination(destination);
    }

    public void SwitchToBehaviourState(int stateIndex)
    {
        previousBehaviourStateIndex = currentBehaviourStateIndex;
        currentBehaviourStateIndex = stateIndex;
        currentBehaviourState = enemyBehaviourStates != null && stateIndex < enemyBehaviourStates.Length ? enemyBehaviourStates[stateIndex] : null;
    }

    public bool SetDestinationToPosition(Vector3 position, bool checkForPath = false)
    {
        NavMeshHit hit;
        bool onMesh = NavMesh.SamplePosition(position, out hit, 2.7f, -1);
        if (checkForPath && !onMesh) return false;
        moveTowardsDestination = true;
        movingTowardsTargetPlayer = false;
        destination = onMesh ? hit.position : position;
        return true;
    }

    public virtual void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
    {
        if (playHitSFX && enemyType != null && enemyType.hitBodySFX != null && creatureSFX != null)
            creatureSFX.PlayOneShot(enemyType.hitBodySFX, 1f);
    }

    /// <summary>
    /// Only calls HitEnemy on this instance, unlike the game, which also sends the hit to the other
    /// clients through a server RPC.
    /// </summary>
    public void HitEnemyOnLocalClient(int force = 1, Vector3 hitDirection = default(Vector3), PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
    {
        HitEnemy(force, playerWhoHit, playHitSFX, hitID);
    }

    public void KillEnemyOnOwnerClient(bool overrideDestroy = false)
    {
        if (!IsOwner) return;
        KillEnemy(overrideDestroy || (enemyType != null && enemyType.destroyOnDeath));
    }

    public virtual void KillEnemy(bool destroy = false)
    {
        isEnemyDead = true;
        if (agent != null) agent.enabled = false;
        if (destroy && IsServer && thisNetworkObject != null) thisNetworkObject.Despawn(true);
    }

    public void ChangeOwnershipOfEnemy(ulong newOwnerClientId)
    {
        if (thisNetworkObject != null) thisNetworkObject.ChangeOwnership(newOwnerClientId);
    }

    public virtual void DaytimeEnemyLeave() { }
}

public class InteractEvent : UnityEvent<PlayerControllerB> { }

/// <summary>
/// Something a player can use with the interact key. With a special character animation the
/// player is held at playerPositionNode until StopSpecialAnimation.
/// </summary>
public class InteractTrigger : MonoBehaviour
{
    public string hoverTip, disabledHoverTip, holdTip, animationString, stopAnimationString;
    public Sprite hoverIcon, disabledHoverIcon;
    public bool interactable = true, oneHandedItemAllowed = true, twoHandedItemAllowed, holdInteraction, interactCooldown,
        specialCharacterAnimation, stopAnimationManually, lockPlayerPosition, setVehicleAnimation, hidePlayerItem,
        allowUseWhileInAnimation, clampLooking, isPlayingSpecialAnimation;
    public float timeToHold = 0.5f, timeToHoldSpeedMultiplier = 1f, cooldownTime = 1f, animationWaitTime = 2f,
        minVerticalClamp, maxVerticalClamp, horizontalClamp;
    public Transform playerPositionNode, overridePlayerParent, lockedPlayer;
    public InteractEvent onInteract, onInteractEarly, onCancelAnimation;

    public void Interact(Transform playerTransform)
    {
        var player = playerTransform.GetComponent<PlayerControllerB>();
        if (!interactable || player == null) return;
        onInteractEarly.Invoke(player);
        if (specialCharacterAnimation) StartCoroutine(SpecialAnimation(player));
        else onInteract.Invoke(player);
    }

    IEnumerator SpecialAnimation(PlayerControllerB player)
    {
        isPlayingSpecialAnimation = true;
        lockedPlayer = player.transform;
        player.inSpecialInteractAnimation = true;
        player.currentTriggerInAnimationWith = this;
        player.inVehicleAnimation = setVehicleAnimation;
        player.clampLooking = clampLooking;
        if (overridePlayerParent != null) player.overridePhysicsParent = overridePlayerParent;
        yield return new WaitForSeconds(animationWaitTime);
        if (lockedPlayer != player.transform) yield break;
        onInteract.Invoke(player);
        if (!stopAnimationManually) StopSpecialAnimation();
    }

    public void StopSpecialAnimation()
    {
        if (lockedPlayer == null) return;
        var player = lockedPlayer.GetComponent<PlayerControllerB>();
        isPlayingSpecialAnimation = false;
        lockedPlayer = null;
        if (player.currentTriggerInAnimationWith == this)
        {
            player.inSpecialInteractAnimation = false;
            player.currentTriggerInAnimationWith = null;
            player.inVehicleAnimation = false;
            player.clampLooking = false;
            if (player.overridePhysicsParent == overridePlayerParent) player.overridePhysicsParent = null;
        }
        onCancelAnimation.Invoke(player);
    }

    // the locked player follows the position node
    void LateUpdate()
    {
        if (isPlayingSpecialAnimation && lockPlayerPosition && lockedPlayer != null && playerPositionNode != null)
        {
            lockedPlayer.position = playerPositionNode.position;
            lockedPlayer.rotation = playerPositionNode.rotation;
        }
    }
}

public class VehicleController : MonoBehaviour
{
    public InteractTrigger passengerSeatTrigger;
}

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance { get; private set; }
    public PlayerControllerB[] allPlayerScripts = new PlayerControllerB[0];
    public bool inShipPhase = true, shipIsLeaving, shipHasLanded;
    public GameObject[] VehiclesList = new GameObject[0];
    // Default, Room and Colliders
    public int collidersAndRoomMaskAndDefault = 1 << 0 | 1 << 8 | 1 << 11;
    public bool allPlayersDead { get { return allPlayerScripts.All(p => p == null || p.isPlayerDead || !p.isPlayerControlled); } }
    void Awake() { Instance = this; }
}

public class RoundManager : MonoBehaviour
{
    public static RoundManager Instance { get; private set; }
    public GameObject[] outsideAINodes = new GameObject[0];
    public List<EnemyAI> SpawnedEnemies = new List<EnemyAI>();
    void Awake() { Instance = this; }

    /// <summary>
    /// enemyNumber is ignored here, and a null enemyType throws. When enemyType is null, the game
    /// instead picks from the current level's enemy list by enemyNumber.
    /// </summary>
    public NetworkObjectReference SpawnEnemyGameObject(Vector3 spawnPosition, float yRot, int enemyNumber, EnemyType enemyType = null)
    {
        var go = Instantiate(enemyType.enemyPrefab, spawnPosition, Quaternion.Euler(0f, yRot, 0f));
        var no = go.GetComponent<NetworkObject>();
        no.Spawn(true);
        SpawnedEnemies.Add(go.GetComponent<EnemyAI>());
        return no;
    }
}

public class HUDManager : MonoBehaviour
{
    public static HUDManager Instance { get; private set; }
    void Awake() { Instance = this; }
    /// <summary>
    /// Prints the header and body to the console and ignores the other arguments, unlike the game,
    /// which shows the tip on the HUD.
    /// </summary>
    public void DisplayTip(string headerText, string bodyText, bool isWarning, bool useSave, string prefsKey)
    {
        Console.WriteLine("TIP: " + headerText + " / " + bodyText);
    }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance { get; private set; }
    public PlayerControllerB localPlayerController;
    void Awake() { Instance = this; }
}

/// <summary>The game's default bindings for the actions the plug-in reads.</summary>
public class IngamePlayerSettings : MonoBehaviour
{
    public static IngamePlayerSettings Instance { get; private set; }
    public PlayerInput playerInput;
    void Awake()
    {
        Instance = this;
        playerInput = gameObject.AddComponent<PlayerInput>();
        playerInput.actions = new InputActionAsset();
        Func<Key[], Func<ButtonControl[]>> keys = ks => () => ks.Select(k => (ButtonControl)Keyboard.current[k]).ToArray();
        playerInput.actions.actions.AddRange(new[] {
            new InputAction("Interact", keys(new[] { Key.E })),
            new InputAction("Jump", keys(new[] { Key.Space })),
            new InputAction("Sprint", keys(new[] { Key.LeftShift })),
            new InputAction("Move", keys(new[] { Key.W, Key.S, Key.A, Key.D })),
            new InputAction("ActivateItem", () => new[] { Mouse.current.leftButton }) });
    }
}

namespace GameNetcodeStuff
{
    /// <summary>
    /// A player. The local one uses the nearest interact trigger it faces when Interact is pressed;
    /// damage lowers health, pushes the player by the force and kills at 0.
    /// </summary>
    public class PlayerControllerB : MonoBehaviour
    {
        public const float grabDistance = 3f;
        public string playerUsername = "Player";
        public ulong actualClientId;
        public int health = 100;
        public bool isPlayerControlled = true, isPlayerDead, isInsideFactory, isInHangarShipRoom, isCrouching,
            inSpecialInteractAnimation, inVehicleAnimation, clampLooking;
        public Transform overridePhysicsParent;
        public InteractTrigger currentTriggerInAnimationWith;
        public Camera gameplayCamera;
        public AudioSource movementAudio, itemAudio;
        public CauseOfDeath causeOfDeath;
        Vector3 externalForce;

        bool IsLocal { get { return GameNetworkManager.Instance != null && GameNetworkManager.Instance.localPlayerController == this; } }

        void Update()
        {
            if (isPlayerDead) return;
            if (externalForce.sqrMagnitude > 0.01f && !inSpecialInteractAnimation)
            {
                var f = externalForce; f.y = 0f;
                transform.position += f * Time.deltaTime;
                externalForce = Vector3.Lerp(externalForce, Vector3.zero, Time.deltaTime * 5f);
            }
            var interact = IngamePlayerSettings.Instance != null ? IngamePlayerSettings.Instance.playerInput.actions.FindAction("Interact", false) : null;
            if (IsLocal && !inSpecialInteractAnimation && interact != null && interact.WasPressedThisFrame())
            {
                var t = TriggerInReach();
                if (t != null) t.Interact(transform);
            }
        }

        // the nearest interactable trigger within reach of the camera and in front of it
        InteractTrigger TriggerInReach()
        {
            var eye = gameplayCamera.transform.position;
            InteractTrigger best = null; float bestD = grabDistance;
            foreach (var t in FindObjectsOfType<InteractTrigger>())
            {
                if (!t.interactable) continue;
                var col = t.GetComponent<Collider>();
                var p = col != null ? col.ClosestPoint(eye) : t.transform.position;
                var to = p - eye; float d = to.magnitude;
                to.y = 0f;
                var fwd = gameplayCamera.transform.forward; fwd.y = 0f;
                if (d > bestD || (to.magnitude > 0.3f && Vector3.Angle(fwd, to) > 60f)) continue;
                best = t; bestD = d;
            }
            return best;
        }

        /// <summary>
        /// hasDamageSFX, callRPC, deathAnimation and fallDamage are ignored in this stub, unlike
        /// the game, which uses them for the damage sound, network sync and the death animation.
        /// </summary>
        public void DamagePlayer(int damageNumber, bool hasDamageSFX = true, bool callRPC = true, CauseOfDeath causeOfDeath = CauseOfDeath.Unknown,
            int deathAnimation = 0, bool fallDamage = false, Vector3 force = default(Vector3))
        {
            if (isPlayerDead || !isPlayerControlled) return;
            health = Math.Max(0, health - damageNumber);
            externalForce += force;
            if (health > 0) return;
            isPlayerDead = true;
            this.causeOfDeath = causeOfDeath;
            Console.WriteLine(playerUsername + " died (" + causeOfDeath + ")");
        }

        public void TeleportPlayer(Vector3 pos, bool withRotation = false, float rot = 0f, bool allowInteractTrigger = false, bool enableController = true)
        {
            transform.position = pos;
            externalForce = Vector3.zero;
            if (withRotation) transform.rotation = Quaternion.Euler(0f, rot, 0f);
        }
    }
}
