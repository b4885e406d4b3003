// Does Unity's part for the game's scripts: builds the prefabs and the three scenes in code (Unity loads
// them from assets), with the inspector values the game runs with.
using System;
using System.Collections.Generic;
using System.Reflection;
using FMODUnity;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.AI;

public static class World
{
    /// <summary>
    /// Layer numbers for GameObject.layer; every mask in this file is built as 1 &lt;&lt; layer.
    /// </summary>
    public const int WorldLayer = 6, PlayerLayer = 8, EnemyLayer = 9, ItemLayer = 10, DestinationLayer = 11;

    public static CustomNetworkManager Manager { get; private set; }
    /// <summary>
    /// Filled by BuildPrefabs during Boot; BuildGame places EnemyPrefab, TestItemPrefab,
    /// CratePrefab and DraggableCratePrefab, so Boot must run before the Game scene is built.
    /// </summary>
    public static GameObject PlayerPrefab, TestItemPrefab, CratePrefab, DraggableCratePrefab, EnemyPrefab, GameStateManagerPrefab;

    public static void Boot()
    {
        // Reset comes first so a second Boot starts from no objects, no coroutines and time 0
        // rather than adding to what an earlier run left.
        Engine.Reset();
        // Scenes are only registered here as builder callbacks; nothing is built until LoadScene
        // names one, and MainMenu builds nothing.
        Engine.RegisterScene("MainMenu", () => { });
        Engine.RegisterScene("Lobby", BuildLobby);
        Engine.RegisterScene("Game", BuildGame);
        // Prefabs must exist before the manager below takes PlayerPrefab and
        // GameStateManagerPrefab.
        BuildPrefabs();

        var manager = new GameObject("NetworkManager");
        Manager = manager.AddComponent<CustomNetworkManager>();
        Manager.lobbyScene = "Lobby";
        Manager.gameScene = "Game";
        Manager.mainMenuScene = "MainMenu";
        Manager.onlineScene = "Lobby";
        Manager.playerPrefab = PlayerPrefab;
        // Set writes the field by name through reflection, whatever its access level, and throws
        // at boot if no such field exists.
        Set(Manager, "gameStateManagerPrefab", GameStateManagerPrefab);
        manager.AddComponent<SteamScript>();
        manager.AddComponent<AudioManager>();
        FMODEvents events = manager.AddComponent<FMODEvents>();
        // Each name becomes the path event:/ followed by that name, with a fresh random GUID, so
        // the GUIDs differ on every Boot; every name must match a field on FMODEvents or Set
        // throws.
        foreach (string name in new[] { "playerFootsteps", "enemyFootsteps", "itemPickUp", "itemImpact", "crateBreak", "weaponHit", "enemyChaseStarted", "enemyNoiseHeard" })
        {
            Set(events, name, new EventReference { Path = "event:/" + name, Guid = new FMOD.GUID { Value = Guid.NewGuid() } });
        }

        var camera = new GameObject("Main Camera");
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 20, 0);
        camera.transform.rotation = Quaternion.Euler(90, 0, 0);
        // Marked to survive scene loads, so the one top-down camera, 20 units up and pitched 90
        // degrees, stays through MainMenu, Lobby and Game.
        UnityEngine.Object.DontDestroyOnLoad(camera);
        // Awake runs on the manager's and camera's components now, before the first scene load.
        Engine.AwakeAll();
        UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
    }

    /// <summary>
    /// Walks from the runtime type up through each base type and writes the first field found with
    /// that name, so a field on a derived type hides a base field of the same name.
    /// </summary>
    public static void Set(object target, string field, object value)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            // DeclaredOnly plus the loop is needed because GetField does not return private fields
            // declared on base types; the second lookup tries the <field>k__BackingField name C#
            // uses for an auto-property's storage, so auto-properties can be set too.
            FieldInfo info = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                             ?? t.GetField($"<{field}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (info != null)
            {
                info.SetValue(target, value);
                return;
            }
        }
        // A misspelled or renamed field fails here at boot instead of leaving an inspector value
        // unset.
        throw new ArgumentException($"{target.GetType().Name} has no field {field}");
    }

    /// <summary>
    /// Parents first, then sets localPosition, so the position is relative to the parent; layer
    /// defaults to 0 unless given.
    /// </summary>
    private static GameObject Child(GameObject parent, string name, Vector3 localPosition, int layer = 0)
    {
        var child = new GameObject(name) { layer = layer };
        child.transform.parent = parent.transform;
        child.transform.localPosition = localPosition;
        return child;
    }

    /// <summary>
    /// Adds a sphere collider of the given radius and a Rigidbody; kinematic bodies are used for
    /// the enemy root and for the ragdoll hips.
    /// </summary>
    private static Rigidbody Body(GameObject go, float radius, bool kinematic)
    {
        go.AddComponent<SphereCollider>().radius = radius;
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.isKinematic = kinematic;
        return body;
    }

    private static RuntimeAnimatorController Clips(params AnimationClip[] clips) => new RuntimeAnimatorController { animationClips = clips };

    /// <summary>
    /// Each (name, time) pair becomes an AnimationEvent naming a method and the clip time it fires
    /// at; for example, ("GetUpAnimationFinished", 0.95f) on a 1-second clip fires just before the
    /// end.
    /// </summary>
    private static AnimationClip Clip(string name, float length, string loopWhile, params (string, float)[] events)
    {
        var clip = new AnimationClip { name = name, length = length, loopWhile = loopWhile };
        clip.events = Array.ConvertAll(events, e => new AnimationEvent { functionName = e.Item1, time = e.Item2 });
        return clip;
    }

    /// <summary>
    /// TestItemPrefab is built first because the crate's crateItems list and the player's Inventory
    /// refer to it.
    /// </summary>
    private static void BuildPrefabs()
    {
        TestItemPrefab = new GameObject("TestItem") { layer = ItemLayer };
        TestItemPrefab.AddComponent<NetworkIdentity>();
        Body(TestItemPrefab, 0.2f, false).linearDamping = 0.5f;
        SmallItem item = TestItemPrefab.AddComponent<SmallItem>();
        item.durability = 2;
        // Each mask holds one layer: 1 << 6 = 64 for the world, 1 << 9 = 512 for enemies, 1 << 8 =
        // 256 for player ragdolls.
        Set(item, "worldLayerMask", (LayerMask)(1 << WorldLayer));
        Set(item, "enemyMask", (LayerMask)(1 << EnemyLayer));
        Set(item, "playerRagdollMask", (LayerMask)(1 << PlayerLayer));
        Set(item, "IdentifierName", "TestItem");
        Set(item, "hitForce", 0.1f);
        // MakePrefab takes the hierarchy out of the live objects, so it never gets Awake or Update
        // itself and serves only as a template for Instantiate.
        Engine.MakePrefab(TestItemPrefab);

        // Crate gets durability 1 and the LargeItem fields below; DraggableCrate gets durability 3
        // and keeps its other fields at their defaults.
        CratePrefab = Crate<LargeItem>("Crate", 1);
        LargeItem crate = CratePrefab.GetComponent<LargeItem>();
        Set(crate, "worldLayerMask", (LayerMask)(1 << WorldLayer));
        Set(crate, "enemyLayerMask", (LayerMask)(1 << EnemyLayer));
        Set(crate, "playerRagdollLayerMask", (LayerMask)(1 << PlayerLayer));
        Set(crate, "hitForce", 0.1f);
        Set(crate, "crateItems", new List<GameObject> { TestItemPrefab });
        Set(crate, "maxItemSpawn", 2);
        DraggableCratePrefab = Crate<DraggableItem>("DraggableCrate", 3);

        GameStateManagerPrefab = new GameObject("GameStateManager");
        GameStateManagerPrefab.AddComponent<NetworkIdentity>();
        GameStateManagerPrefab.AddComponent<GameStateManager>();
        Engine.MakePrefab(GameStateManagerPrefab);

        BuildPlayerPrefab();
        BuildEnemyPrefab();
    }

    /// <summary>
    /// Shared by both crate prefabs; the Item constraint is what lets durability be set on T
    /// without a cast.
    /// </summary>
    private static GameObject Crate<T>(string name, int durability) where T : Item, new()
    {
        var crate = new GameObject(name) { layer = ItemLayer };
        crate.AddComponent<NetworkIdentity>();
        crate.AddComponent<BoxCollider>();
        crate.AddComponent<Rigidbody>().linearDamping = 1f;
        crate.AddComponent<T>().durability = durability;
        return Engine.MakePrefab(crate);
    }

    /// <summary>
    /// Builds Player with children Orientation and PlayerObj, and PlayerObj holds Hips and
    /// Interaction; the components on Interaction find Inventory and PlayerMovement through
    /// GetComponentInParent, so Interaction has to stay below the Player root.
    /// </summary>
    private static void BuildPlayerPrefab()
    {
        var player = new GameObject("Player") { layer = PlayerLayer };
        player.AddComponent<NetworkIdentity>();
        Body(player, 0.5f, false).linearDamping = 5f;
        Transform orientation = Child(player, "Orientation", Vector3.zero).transform;
        GameObject model = Child(player, "PlayerObj", Vector3.zero);
        GameObject hips = Child(model, "Hips", new Vector3(0, 0.2f, 0), PlayerLayer);
        Rigidbody hipsBody = Body(hips, 0.3f, true);
        GameObject interaction = Child(model, "Interaction", new Vector3(0, 0, 0.3f));
        // Offsets add up: Interaction sits 0.3 ahead of PlayerObj and ThrowPoint 1 further ahead
        // and 0.3 up, so with no rotation thrown items appear at (0, 0.3, 1.3) from the player.
        Transform throwPoint = Child(interaction, "ThrowPoint", new Vector3(0, 0.3f, 1f)).transform;
        LineRenderer dragLine = Child(interaction, "DragLine", Vector3.zero).AddComponent<LineRenderer>();

        // The Animator sits on PlayerObj; PlayerThrowing reaches it with GetComponentInChildren
        // from PlayerMovement's object.
        model.AddComponent<Animator>().runtimeAnimatorController = Clips(
            Clip("playerStandUp", 1f, null, ("GetUpAnimationFinished", 0.95f)),
            Clip("playerWalk", 0.5f, "isWalking", ("PlayFootstepSound", 0.25f)));
        model.AddComponent<PlayerAnimationEvents>();
        model.AddComponent<NoiseEmitter>();

        PlayerMovement movement = player.AddComponent<PlayerMovement>();
        Set(movement, "walkSpeed", 4f);
        Set(movement, "aimSpeed", 2f);
        Set(movement, "crouchSpeed", 2f);
        Set(movement, "rotationSpeed", 10f);
        Set(movement, "orientation", orientation);
        Set(movement, "player", player.transform);
        Set(movement, "playerObj", model.transform);
        movement.canMove = true;
        Set(player.AddComponent<PlayerHealth>(), "maxHealth", 100);
        PlayerRagdoll ragdoll = player.AddComponent<PlayerRagdoll>();
        Set(ragdoll, "knockoutTime", 3f);
        // Hips is the only ragdoll body: a kinematic sphere on PlayerLayer.
        Set(ragdoll, "ragdollRigidbodies", new[] { hipsBody });
        Inventory inventory = player.AddComponent<Inventory>();
        Set(inventory, "testItemPrefab", TestItemPrefab);
        player.AddComponent<PlayerNetwork>();
        player.AddComponent<PlayerSceneHandler>();
        player.AddComponent<StudioListener>();
        player.AddComponent<PlayerAudioListener>();

        // This LineRenderer on Interaction starts disabled; PlayerDragController is given the one
        // on DragLine instead.
        interaction.AddComponent<LineRenderer>().enabled = false;
        PlayerInteraction fov = interaction.AddComponent<PlayerInteraction>();
        // Interaction sees only items within 2 units and a 120-degree cone, blocked by world
        // geometry.
        SetFov(fov, 2f, 120f, 1 << ItemLayer);
        PlayerThrowing throwing = interaction.AddComponent<PlayerThrowing>();
        Set(throwing, "throwPoint", throwPoint);
        Set(throwing, "throwForce", 8f);
        Set(throwing, "upwardKickForce", 3f);
        Set(throwing, "kickForce", 8f);
        Set(throwing, "kickDelay", 0.3f);
        Set(throwing, "cooldownTime", 1f);
        Set(interaction.AddComponent<PlayerDragController>(), "lineRenderer", dragLine);
        PlayerPrefab = Engine.MakePrefab(player);
    }

    /// <summary>
    /// Shared by the player's pickup view and the enemy's sight; obstacles are always the world
    /// layer and searches are spaced 0.1 apart.
    /// </summary>
    private static void SetFov(FOV fov, float radius, float angle, int targetMask)
    {
        Set(fov, "viewRadius", radius);
        Set(fov, "viewAngle", angle);
        Set(fov, "targetMask", (LayerMask)targetMask);
        Set(fov, "obstacleMask", (LayerMask)(1 << WorldLayer));
        Set(fov, "searchDelay", 0.1f);
    }

    private static void BuildEnemyPrefab()
    {
        var enemy = new GameObject("Enemy") { layer = EnemyLayer };
        enemy.AddComponent<NetworkIdentity>();
        Body(enemy, 0.5f, true);
        enemy.AddComponent<NavMeshAgent>();
        GameObject model = Child(enemy, "EnemyObj", Vector3.zero);
        model.AddComponent<Animator>().runtimeAnimatorController = Clips(
            Clip("enemySwingMelee", 1f, null, ("EnableWeaponCollider", 0.3f), ("DisableWeaponCollider", 0.7f)),
            Clip("enemyStandUpB", 1.5f, null),
            Clip("enemyWalk", 0.6f, "isWalking", ("PlayFootstepSound", 0.3f)));
        model.AddComponent<EnemyAnimationEvents>();
        Rigidbody hipsBody = Body(Child(model, "Hips", new Vector3(0, 0.5f, 0), EnemyLayer), 0.3f, true);
        // The weapon trigger sits 1.2 ahead of the model with radius 0.9 and starts disabled; the
        // swing clip carries events named EnableWeaponCollider at 0.3 and DisableWeaponCollider at
        // 0.7 of its 1-second length.
        GameObject weapon = Child(model, "Weapon", new Vector3(0, 0, 1.2f));
        weapon.AddComponent<SphereCollider>().radius = 0.9f;
        weapon.GetComponent<SphereCollider>().isTrigger = true;
        weapon.GetComponent<SphereCollider>().enabled = false;

        EnemyAI ai = enemy.AddComponent<EnemyAI>();
        Set(ai, "patrolSpeed", 2f);
        Set(ai, "chaseSpeed", 4f);
        Set(ai, "idleWaitTime", 2f);
        Set(ai, "destinationSearchRadius", 10f);
        Set(ai, "destinationLayerMask", (LayerMask)(1 << DestinationLayer));
        Set(ai, "isWalkingStates", new List<EnemyAI.EnemyState> { EnemyAI.EnemyState.Patrol, EnemyAI.EnemyState.Chase, EnemyAI.EnemyState.Investigate });
        Set(ai, "isAttackingStates", new List<EnemyAI.EnemyState> { EnemyAI.EnemyState.Attack });
        Set(ai, "isStandingUpStates", new List<EnemyAI.EnemyState> { EnemyAI.EnemyState.StandUp });
        EnemyRagdoll ragdoll = enemy.AddComponent<EnemyRagdoll>();
        Set(ragdoll, "knockoutTime", 3f);
        Set(ragdoll, "ragdollRigidbodies", new[] { hipsBody });
        // The enemy sees players within 8 units in a 90-degree cone, four times the player's
        // pickup radius.
        SetFov(enemy.AddComponent<EnemyFOV>(), 8f, 90f, 1 << PlayerLayer);
        EnemyAttack attack = enemy.AddComponent<EnemyAttack>();
        Set(attack, "attackDamage", 50);
        Set(attack, "attackForce", 5f);
        Set(attack, "playerRigidbodiesLayerMask", (LayerMask)(1 << PlayerLayer));
        enemy.AddComponent<EnemyNoiseListener>();
        // EnemyWeapon is handed the EnemyAttack on the root, since the weapon lives on a child
        // object.
        Set(weapon.AddComponent<EnemyWeapon>(), "_enemyAttack", attack);

        GameObject text = Child(enemy, "StateText", new Vector3(0, 2.2f, 0));
        EnemyStateText stateText = text.AddComponent<EnemyStateText>();
        Set(stateText, "_enemyAI", ai);
        Set(stateText, "_text", text.AddComponent<TMP_Text>());
        EnemyPrefab = Engine.MakePrefab(enemy);
    }

    /// <summary>
    /// Position is the box centre and size its full extent, so the 1-high floor at y = -0.5 has its
    /// top at y = 0.
    /// </summary>
    private static void Block(string name, Vector3 position, Vector3 size)
    {
        var block = new GameObject(name) { layer = WorldLayer };
        block.transform.position = position;
        block.AddComponent<BoxCollider>().size = size;
    }

    private static void StartPositions(params Vector3[] positions)
    {
        foreach (Vector3 position in positions)
        {
            new GameObject("StartPosition").AddComponent<NetworkStartPosition>().transform.position = position;
        }
    }

    private static GameObject Place(GameObject prefab, float x, float y, float z)
    {
        GameObject go = UnityEngine.Object.Instantiate(prefab, new Vector3(x, y, z), Quaternion.identity);
        // Instantiate names the copy with a (Clone) suffix; it is set back to the prefab's name.
        go.name = prefab.name;
        return go;
    }

    private static void BuildLobby()
    {
        Block("Floor", new Vector3(0, -0.5f, 0), new Vector3(20, 1, 20));
        // Four spawn points 2 units from the centre at y 0.5, half a unit above the floor top.
        StartPositions(new Vector3(-2, 0.5f, 0), new Vector3(2, 0.5f, 0), new Vector3(0, 0.5f, -2), new Vector3(0, 0.5f, 2));
    }

    // The dungeon: players start in the south-west, the enemy patrols the north-east behind a wall.
    private static void BuildGame()
    {
        // The 40 by 40 floor spans -20 to 20 on x and z; the wall at x = 4 runs from z = 6 to z =
        // 14 and is 2 high.
        Block("Floor", new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40));
        Block("Wall", new Vector3(4, 1, 10), new Vector3(0.5f, 2, 8));
        new GameObject("DungeonHandler").AddComponent<DungeonHandler>();
        StartPositions(new Vector3(-10, 0.5f, -10), new Vector3(-8, 0.5f, -10), new Vector3(-10, 0.5f, -12), new Vector3(-8, 0.5f, -12));
        // The enemy starts at (10, 10); the four destination points below are 6, 6, 6 and 3 units
        // from it, all inside its destinationSearchRadius of 10.
        Place(EnemyPrefab, 10, 0.5f, 10);
        foreach (Vector3 point in new[] { new Vector3(10, 0.5f, 16), new Vector3(16, 0.5f, 10), new Vector3(10, 0.5f, 4), new Vector3(7, 0.5f, 10) })
        {
            var destination = new GameObject("DestinationPoint") { layer = DestinationLayer };
            destination.transform.position = point;
            // Trigger colliders on DestinationLayer make these points findable through the enemy's
            // destinationLayerMask.
            destination.AddComponent<SphereCollider>().isTrigger = true;
        }
        // Items at y 0.2, their collider radius, rest on the floor top; crates are placed at y
        // 0.5.
        Place(TestItemPrefab, -10, 0.2f, -8);
        Place(TestItemPrefab, -8, 0.2f, -8);
        Place(CratePrefab, -6, 0.5f, -10);
        Place(DraggableCratePrefab, -10, 0.5f, -14);
    }
}
