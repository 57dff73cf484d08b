using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's jobs, each in its scene as a Unity scene would hold it (the example's level, or a few
/// objects built here) and run by frames of the engine stand-in.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Copies the posted list into an array so that Assert.Equal compares it element by element in
    /// posting order. As the expected arrays show, each entry reads as the event's name, "on" and
    /// the object's name.
    /// </summary>
    private static string[] Posted { get { return Fabric.EventManager.Instance.posted.ToArray(); } }

    /// <summary>
    /// Calls Host.Frame count times with the same step, 0.1 s unless one is given, so Frames(10) is
    /// ten steps of 0.1. A step of 0 lets scripts update without passing them any time.
    /// </summary>
    private static void Frames(int count, float seconds = 0.1f)
    {
        for (int i = 0; i < count; i++)
        {
            Host.Frame(seconds);
        }
    }

    /// <summary>A new scene with the player: a character controller at the origin.</summary>
    private static CharacterController Player()
    {
        Host.Clear();
        PlayerPrefs.DeleteAll();
        return new GameObject("Player").AddComponent<CharacterController>();
    }

    private static T Add<T>(string name) where T : Component
    {
        return new GameObject(name).AddComponent<T>();
    }

    internal static void Near(Vector3 expected, Vector3 actual)
    {
        // Passes when the points are less than 0.001 apart. The message prints both, so a failure
        // shows by how much they differ.
        Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + ", got " + actual);
    }

    /// <summary>Runs the code as on a machine that writes one and a half as "1,5".</summary>
    internal static void WithDecimalComma(Action run)
    {
        // The clone of the invariant culture uses ',' for decimals and '.' for grouping.
        // Culture-dependent parsing then reads "1.4" as 14 instead of failing. The finally block
        // restores the old culture even when run throws, so a failed assertion can't leave later
        // tests with the comma.
        CultureInfo previous = CultureInfo.CurrentCulture, comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        comma.NumberFormat.NumberGroupSeparator = ".";
        CultureInfo.CurrentCulture = comma;
        try { run(); } finally { CultureInfo.CurrentCulture = previous; }
    }

    private static void Near(Rect expected, Rect actual)
    {
        // Position and size are checked separately, each pair as a vector with z 0, so each must
        // be within 0.001.
        Near(new Vector3(expected.x, expected.y, 0), new Vector3(actual.x, actual.y, 0));
        Near(new Vector3(expected.width, expected.height, 0), new Vector3(actual.width, actual.height, 0));
    }

    [Fact]
    public void LoadBuildsTheSavedRoomWithItsMaterialsDoorWindowAndTable()
    {
        Scenes.Level level = PlayerScriptTests.Level();
        ConstructedObject[] built = level.construction.constructed;
        // The save's six objects come back in this order. The indexes used here and in later tests
        // therefore mean floor 0, ceiling 1 and walls 2 to 5.
        Assert.Equal(new[] { "Floor 1", "Ceiling 1", "Wall 2", "Wall 3", "Wall 4", "Wall 5" }, built.Select(obj => obj.gameObject.name));
        Transform floor = built[0].gameObject.transform;
        Assert.Equal(2.4f, built[1].position.y, 3);
        Assert.All(built.Skip(1), obj => Assert.Same(floor, obj.gameObject.transform.parent));
        Assert.Equal("Oak", built[0].gameObject.renderer.sharedMaterial.name);
        Assert.Equal("Brick", built[2].gameObject.renderer.sharedMaterial.name);
        // 256-pixel units over Oak's 256 and Brick's 512 pixels, at the settings' scale of 0.5.
        Assert.Equal(1.5f, built[0].mesh.uv.Max(uv => uv.x), 3);
        // For the brick wall, 2.4 high, that gives 2.4 × 256 / 512 × 0.5 = 0.6.
        Assert.Equal(0.6f, built[2].mesh.uv.Max(uv => uv.y), 3);

        Transform door = built[2].gameObject.transform.GetChild(0);
        Assert.Equal(LayerMask.NameToLayer("Door"), door.gameObject.layer);
        Assert.Equal(6, door.GetComponent<ObjectIDHolder>().id);
        Assert.False(door.GetChild(0).GetChild(0).GetComponent<Renderer>().enabled);
        Assert.Equal(8, built[4].gameObject.transform.GetChild(0).GetComponent<ObjectIDHolder>().id);

        Transform table = level.room.floorSettings.created.Single();
        Assert.Equal("Table(Clone)", table.name);
        Assert.Same(floor, table.parent);
        Assert.Equal(LayerMask.NameToLayer("Inventory"), table.gameObject.layer);
        Near(new Vector3(1, 0, 1), table.position);
    }

    [Fact]
    public void DoorHolesStartAtTheFloorAndWindowHolesSitAroundTheirBox()
    {
        Scenes.Level level = PlayerScriptTests.Level();
        // The door is 0.9 by 2 in the middle of a 6 by 2.4 wall; the window's pane 1 by 0.8 about 1.4 up.
        Near(new Rect(0.5f - 0.075f * 0.999f, 0, 0.15f * 0.999f, 2 / 2.4f * 0.999f), ((ConstructedWall)level.construction.constructed[2]).holes.Single().hole);
        Rect window = ((ConstructedWall)level.construction.constructed[4]).holes.Single().hole;
        Near(new Rect(0.5f - 0.5f / 6 * 0.999f, 1.4f / 2.4f - 0.4f / 2.4f * 0.999f, 1 / 6f * 0.999f, 0.8f / 2.4f * 0.999f), window);
        // Building the level again under the comma culture must give the same window rect. That
        // holds only if the save's decimals are read without the current culture.
        WithDecimalComma(() => level = PlayerScriptTests.Level());
        Near(window, ((ConstructedWall)level.construction.constructed[4]).holes.Single().hole);
    }

    [Fact]
    public void LoadRejectsUnknownTypesAndChildNodesAndOnlyLogsUnknownTopNodes()
    {
        Scenes.Level level = PlayerScriptTests.Level();
        // One rect string is shared by the loads, so only the type, the child node or the top node
        // differs between them.
        string rect = " id=\"9\" rect=\"0;1;0;1;1;0;0;0;0;1;0;0\"";
        Exception type = Assert.ThrowsAny<Exception>(() => level.room.Load("<save><co type=\"Roof\"" + rect + " /></save>"));
        // The messages are compared exactly, so they must stay in step with the loader's text.
        Assert.Equal("Unsupported type in load: Roof", type.Message);
        Exception child = Assert.ThrowsAny<Exception>(() => level.room.Load("<save><co type=\"Wall\"" + rect + "><lamp /></co></save>"));
        Assert.Equal("Uknown child node [lamp]", child.Message);
        // An unknown top node does not throw. The load carries on, and the only sign of it is this
        // log line, checked as the latest one.
        level.room.Load("<save><note /></save>");
        Assert.Equal("Log: 0: Found node named [note]", Host.Log.Last());
    }

    [Fact]
    public void SelectingTheRoomWithLoadSetLoadsItsLevelWithItsBottomCentreAtTheOrigin()
    {
        Scenes.Level level = PlayerScriptTests.Level();
        ShrinkingRoomConstructor editor = Add<ShrinkingRoomConstructor>("Editor room");
        editor.constructor = level.construction;
        editor.wallSettings = level.room.wallSettings;
        editor.floorSettings = level.room.floorSettings;
        editor.level = new TextAsset(File.ReadAllText("level.xml"));
        editor.load = true;
        editor.gameObject.SendMessage("OnDrawGizmosSelected");
        // The hook clears load, so selecting the object again does nothing until load is set once
        // more, as the steps below do.
        Assert.False(editor.load);
        // The table's unit cube, standing about its place on the floor, reached 0.5 below the origin.
        Near(new Vector3(0, 0.5f, 0), level.construction.constructed[6].gameObject.transform.position);

        // Selected again after the first room was moved aside: the new room alone is centred.
        level.construction.constructed[6].gameObject.transform.position = new Vector3(10, 0.5f, 0);
        editor.load = true;
        editor.gameObject.SendMessage("OnDrawGizmosSelected");
        // Each load of level.xml adds six objects to the same constructed list. Indexes 0 to 5 are
        // the level's own and 6 to 11 the first selection's, so 12 is the second room's first
        // object and the third load's objects start at 18.
        Near(new Vector3(0, 0.5f, 0), level.construction.constructed[12].gameObject.transform.position);

        // Two floors side by side at the top of the save move together, their middle to the origin.
        editor.level = new TextAsset("<save><co type=\"Floor\" id=\"20\" rect=\"0;0;1;1;0;1;0;0;0;1;0;0\" /><co type=\"Floor\" id=\"21\" rect=\"1;0;1;2;0;1;1;0;0;2;0;0\" /></save>");
        editor.load = true;
        editor.gameObject.SendMessage("OnDrawGizmosSelected");
        // Skip(18) drops the earlier loads' objects, and the name filter keeps this save's two
        // floors in load order.
        Transform[] floors = level.construction.constructed.Skip(18).Where(obj => obj.gameObject.name.StartsWith("Floor")).Select(obj => obj.gameObject.transform).ToArray();
        Assert.Equal(-1, floors[0].position.x, 3);
        Near(floors[0].position, floors[1].position);
    }

    [Fact]
    public void LoadTakesWallFurnitureAndMaterialsFromTheirDataAssets()
    {
        Scenes.Level level = PlayerScriptTests.Level();
        Furniture shelf = new Furniture();
        shelf.prefab = new GameObject[] { Host.Prefab(Scenes.Cube("Shelf")) };
        level.room.wallSettings.furniture = new Furniture[] { shelf };
        level.room.Load("<save><co type=\"Wall\" id=\"9\" rect=\"0;1;0;1;1;0;0;0;0;1;0;0\" material=\"Oak\">"
            + "<obj id=\"10\" name=\"Shelf\" door=\"false\" window=\"false\" position=\"0.5;1;0\" rotation=\"0;0;0;1\" /></co></save>");
        // The Shelf node is built from the one prefab set in the wall settings, which replace the
        // level's list for this load. Its instance carries the '(Clone)' suffix.
        Assert.Equal("Shelf(Clone)", level.room.wallSettings.created.Single().name);
        Assert.Equal("Oak", level.construction.constructed.Last().gameObject.renderer.sharedMaterial.name);
    }

    [Fact]
    public void TranslateWallMovesItsWallByDirectionTimesTheSpeedCurve()
    {
        Scenes.Level level = PlayerScriptTests.Level();
        Transform east = level.construction.constructed[3].gameObject.transform, west = level.construction.constructed[5].gameObject.transform;
        // A single key holds 3 at every time, so the east wall moves at a constant rate for the
        // ten frames. The west wall keeps its own curve.
        east.GetComponentInChildren<TranslateWall>().speed = new AnimationCurve(new Keyframe(0, 3));
        Frames(10);
        Near(new Vector3(-1.5f, 0, 0), east.position);
        Near(new Vector3(0.5f, 0, 0), west.position);
    }

    [Fact]
    public void SpeedupShrinkingScalesTheWallsByTheStoredSpeedAndDoublesItForTheNextTry()
    {
        Scenes.Level level = PlayerScriptTests.Level();
        Frames(1);
        Assert.Equal(0.5f, level.construction.constructed[3].gameObject.GetComponentInChildren<TranslateWall>().direction.magnitude, 3);
        Assert.Equal(2, PlayerPrefs.GetFloat("ShrinkSpeed", 0));

        // The level is built again without clearing PlayerPrefs, so the second run starts from the
        // stored 2. The walls' speed doubles from 0.5 to 1, and the stored value from 2 to 4.
        level = Scenes.BuildLevel(File.ReadAllText("level.xml"));
        Frames(1);
        Assert.Equal(1, level.construction.constructed[3].gameObject.GetComponentInChildren<TranslateWall>().direction.magnitude, 3);
        Assert.Equal(4, PlayerPrefs.GetFloat("ShrinkSpeed", 0));

        SpeedupShrinking shrinking = UnityEngine.Object.FindObjectOfType(typeof(SpeedupShrinking)) as SpeedupShrinking;
        shrinking.reset = true;
        shrinking.gameObject.SendMessage("OnDrawGizmosSelected");
        Assert.Equal(1, PlayerPrefs.GetFloat("ShrinkSpeed", 0));
    }

    [Fact]
    public void TheBlurGrowsAsTheNearestWallComesWithinBlurStart()
    {
        Scenes.Level level = PlayerScriptTests.Level();
        // Steps of 0 seconds let the scripts update without time passing, so the blur depends only
        // on where the player stands.
        Frames(2, 0);
        Assert.False(level.blur.enabled);
        level.player.transform.position = new Vector3(2, 1, -1);
        Frames(2, 0);
        Assert.True(level.blur.enabled);
        // 0.95 from the east wall, blurStart 2: (2 - 0.95) / 2 of the way to 5.
        Assert.Equal(2.625f, level.blur.blurSize, 3);
    }

    private static Death DyingPlayer()
    {
        Death death = Player().gameObject.AddComponent<Death>();
        death.source = Add<Light>("Light");
        death.intensity = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
        return death;
    }

    [Fact]
    public void DeathFadesTheLightPostsItsSoundsAndReloadsAndTheStartRevivesSlowly()
    {
        Death death = DyingPlayer();
        // Died is set before the first frame, as a previous death leaves it (see below). The start
        // clears it back to 0 once its fade is over.
        PlayerPrefs.SetInt("Died", 1);
        Frames(21);
        Assert.Equal(0.5f, death.source.intensity, 3);
        Frames(22);
        Assert.Equal(0, death.source.intensity);
        Assert.Equal(0, PlayerPrefs.GetInt("Died", 1));

        // The three sounds are posted during the message itself, before any frame runs.
        death.SendMessage("playerDeath", "drowning");
        Assert.Equal(new[] { "SceneChange on Player", "BreathStop on Player", "BreathHyper on Player" }, Posted);
        Frames(4);
        // 0.6 is the curve's value 0.4 s in, after four steps of 0.1 s.
        Assert.Equal(0.6f, death.source.intensity, 3);
        Frames(7);
        Assert.Equal(1, PlayerPrefs.GetInt("Died", 0));
        Assert.Equal(new[] { "0" }, Host.LevelRequests);
    }

    [Fact]
    public void WaterAboveItsMaximumDrownsThePlayer()
    {
        GameObject player = DyingPlayer().gameObject;
        DeathByWater water = Add<DeathByWater>("Water");
        water.player = player;
        // The player stays at the origin, so only the water's height changes between the two
        // checks.
        water.transform.position = new Vector3(0, 0.9f, 0);
        Frames(2);
        Assert.Empty(Posted);
        water.transform.position = new Vector3(0, 1.1f, 0);
        // Above the water on every frame of the 1 s fade: one death, one reload.
        Frames(12);
        Assert.Equal(new[] { "SceneChange on Player", "BreathStop on Player", "BreathHyper on Player" }, Posted);
        Assert.Equal(new[] { "0" }, Host.LevelRequests);
    }

    [Fact]
    public void WaterSlowsTheMotorAsItRises()
    {
        CharacterMotor motor = Player().gameObject.AddComponent<CharacterMotor>();
        WaterSlowsUDown slows = Add<WaterSlowsUDown>("Water");
        slows.motor = motor;
        slows.water = slows.transform;
        slows.transform.position = new Vector3(0, 0.85f, 0);
        Frames(1);
        Assert.Equal(1.5f, motor.movement.maxForwardSpeed, 3);
        Assert.Equal(1.5f, motor.movement.maxSidewaysSpeed, 3);
        slows.transform.position = new Vector3(0, 3, 0);
        Frames(1);
        Assert.Equal(1, motor.movement.maxForwardSpeed);
    }

    [Fact]
    public void FootstepsSoundOncePerStepLength()
    {
        Footsteps steps = Player().gameObject.AddComponent<Footsteps>();
        // Each move comes after its frame, so the six frames see x at 0, 0.45 and so on up to
        // 2.25. Walking 2.25 in all gives two footsteps.
        for (int i = 1; i <= 6; i++)
        {
            Frames(1);
            steps.transform.position = new Vector3(0.45f * i, 0, 0);
        }
        Assert.Equal(new[] { "Footstep on Player", "Footstep on Player" }, Posted);
        steps.isWater = true;
        // The loop leaves the player at 2.7. After four frames there, the jump back of 2.7 in one
        // frame makes the water footstep the last event.
        Frames(4);
        steps.transform.position = new Vector3(0, 0, 0);
        Frames(1);
        Assert.Equal("FootstepWater on Player", Posted.Last());
    }

    [Fact]
    public void AmbientAndBreathSoundOnThePlayerWhenTheyStart()
    {
        Host.Clear();
        Add<AmbientControl>("Cave").ambient = "Drips";
        // With no player in the scene, the ambient sound is posted on its own object.
        Frames(1);
        Assert.Equal(new[] { "Drips on Cave" }, Posted);

        Player();
        Add<AmbientControl>("Cave").ambient = "Drips";
        Add<Breath>("Lungs").breath = "BreathCalm";
        Frames(1);
        // Once a player exists, both scripts post on it, and the breath posts BreathStop before
        // its own sound.
        Assert.Equal(new[] { "Drips on Player", "BreathStop on Player", "BreathCalm on Player" }, Posted);
    }

    [Fact]
    public void AutoFocusSetsTheFocalLengthToWhatTheCameraLooksAt()
    {
        Host.Clear();
        AutoFocus focus = Add<AutoFocus>("Camera");
        focus.cam = focus.transform;
        focus.dof = focus.gameObject.AddComponent<DepthOfFieldScatter>();
        Scenes.Cube("Rock").transform.position = new Vector3(0, 0, 5);
        // The focus object sits at the origin facing +z and uses its own transform as the camera.
        // 4.5 matches the near face of a one-unit cube centred at z 5.
        Frames(1);
        Assert.Equal(4.5f, focus.dof.focalLength, 3);
    }

    [Fact]
    public void PairedStonesCloseInTogetherUntilMinDistance()
    {
        Host.Clear();
        CaveStone stone = Scenes.Cube("Rock A").AddComponent<CaveStone>();
        stone.transform.position = new Vector3(-3, 0, 0);
        stone.other = Scenes.Cube("Rock B").transform;
        stone.other.position = new Vector3(3, 0, 0);
        // The gap of 6 closes by 0.4 a frame: 1.2 after 12 frames, 0.8 after 13 and 0.4 after 14,
        // where it stays for the rest of the 100. The sum staying 0 shows that both stones move by
        // the same amount.
        Frames(100);
        // Closing at 0.4 a frame, they stop on the step after the gap fell below 1.
        Assert.Equal(0.4f, stone.other.position.x - stone.transform.position.x, 3);
        Assert.Equal(0, stone.other.position.x + stone.transform.position.x, 3);
    }

    private static void Click(Vector3 at)
    {
        // Puts the pointer on the pixel where the main camera shows the point. It then holds the
        // left button for one frame and releases it on the next, so scripts that react to either
        // the press or the release see the click.
        Input.mousePosition = Camera.main.WorldToScreenPoint(at);
        Host.SetMouseButton(0, true);
        Frames(1);
        Host.SetMouseButton(0, false);
        Frames(1);
    }

    [Fact]
    public void ClickingThisRockAndThenAnotherStoresThePairAndAClickOffTheRockIsIgnored()
    {
        Host.Clear();
        PlayerPrefs.DeleteAll();
        Scenes.MainCamera(new Vector3(0, 0, -10), Vector3.zero);
        Scenes.Cube("Rock A").AddComponent<CaveStone>().transform.position = new Vector3(-2, 0, 0);
        Scenes.Cube("Rock B").transform.position = new Vector3(2, 0, 0);
        // One frame first, so the scripts have started before any click.
        Frames(1);
        Click(new Vector3(0, 3, 0));
        Click(new Vector3(2, 0, 0));
        // A miss at (0, 3, 0) followed by a click on Rock B pairs nothing: the pair starts only
        // with Rock A, the rock carrying the CaveStone. An unset key reads back as "".
        Assert.Equal("", PlayerPrefs.GetString("PairWithRock A"));
        Click(new Vector3(-2, 0, 0));
        Click(new Vector3(2, 0, 0));
        Assert.Equal("Rock B", PlayerPrefs.GetString("PairWithRock A"));
    }

    [Fact]
    public void TheDoorSwingsWhileThePlayerSlidesExactlyOntoTheTargetThenTheLevelLoads()
    {
        Transform player = Player().transform;
        DoorOpen door = Add<DoorOpen>("Door");
        door.playerTarget = new GameObject("Target").transform;
        door.playerTarget.position = new Vector3(3, 0, 0);
        door.levelToLoadName = "Cave";
        Frames(1, 0.2f);
        // The first 0.2 s step shows the rates: 24° for the door and 0.8 for the player. Four such
        // steps would make 96° and 3.2, so both stop at their ends, and the player's end is
        // checked exactly.
        Near(new Vector3(0, 0, 24), door.transform.eulerAngles);
        Near(new Vector3(0.8f, 0, 0), player.position);
        Frames(3, 0.2f);
        Assert.Equal(90, door.transform.eulerAngles.z, 3);
        Assert.Equal(new Vector3(3, 0, 0), player.position);
        Assert.Empty(Host.LevelRequests);
        // The level is asked for only on the step after both have arrived, together with the
        // SceneChange sound.
        Frames(1, 0.2f);
        Assert.Equal(new[] { "Cave" }, Host.LevelRequests);
        Assert.Equal(new[] { "SceneChange on Player" }, Posted);
    }

    [Fact]
    public void TheTriggerEnablesForThePlayerButWithoutTheKeyFadesItsTextInAndOutOnce()
    {
        CharacterController player = Player();
        TriggerEnable trigger = Add<TriggerEnable>("Trigger");
        trigger.enableMe = Add<Blur>("Door blur");
        trigger.enableMe.enabled = false;
        trigger.requireKey = true;
        trigger.itemInteractor = player.gameObject.AddComponent<ItemInteract>();
        trigger.keyText = "Locked";
        Frames(1);

        // A rock's collider entering must change nothing; only the player's controller counts.
        trigger.SendMessage("OnTriggerEnter", Scenes.Cube("Rock").GetComponent<Collider>());
        trigger.SendMessage("OnTriggerEnter", player);
        Frames(5);
        // GUI.color is static, so its alpha shows the text's fade: half in after five 0.1 s
        // frames.
        Assert.Equal(0.5f, GUI.color.a, 3);
        // A second entry while the text is showing must not restart the fade, hence the per-frame
        // check below and the single log line.
        trigger.SendMessage("OnTriggerEnter", player);
        for (int frame = 0; frame < 60; frame++)
        {
            // In, held, then out from full: no frame drops the text by more than a step.
            float shown = GUI.color.a;
            Frames(1);
            Assert.True(GUI.color.a > shown - 0.15f, "alpha fell from " + shown + " to " + GUI.color.a);
        }
        // After the 60 frames no label is left, and the key message was logged once although the
        // player entered twice.
        Assert.Empty(Host.Labels);
        Assert.Single(Host.Log, "Log: This Door Requires A Key!");
        Assert.False(trigger.enableMe.enabled);

        // With the key, entering enables the target at once, inside the message.
        trigger.itemInteractor.hasKey = true;
        trigger.SendMessage("OnTriggerEnter", player);
        Assert.True(trigger.enableMe.enabled);
    }

    [Fact]
    public void TimedMonoEnableEnablesAfterItsDelay()
    {
        Host.Clear();
        TimedMonoEnable timed = Add<TimedMonoEnable>("Timer");
        timed.enable = Add<Blur>("Blur");
        timed.enable.enabled = false;
        timed.delay = 0.5f;
        // Five 0.1 s frames reach the 0.5 s delay exactly and the target is still off; by the
        // seventh frame it is on.
        Frames(5);
        Assert.False(timed.enable.enabled);
        Frames(2);
        Assert.True(timed.enable.enabled);
    }

    [Fact]
    public void TimerEnableReleasesTheRockAfterItsDelayWithItsSound()
    {
        Host.Clear();
        TimerEnable timer = Add<TimerEnable>("Rock");
        Rigidbody body = timer.gameObject.AddComponent<Rigidbody>();
        body.isKinematic = true;
        timer.soundAlso = true;
        // The delay is left at its default, which puts the release after the twentieth frame and
        // by the twenty-second. The release also wakes the body and posts RockFall.
        Frames(20);
        Assert.True(body.isKinematic);
        Frames(2);
        Assert.False(body.isKinematic || body.IsSleeping());
        Assert.Equal(new[] { "RockFall on Rock" }, Posted);
    }

    [Fact]
    public void EnableRigidbodiesReleasesEachTileOnceThenStops()
    {
        Host.Clear();
        EnableRigidbodies release = Add<EnableRigidbodies>("Tiles");
        release.root = release.gameObject;
        Rigidbody[] tiles = new Rigidbody[3];
        for (int i = 0; i < 3; i++)
        {
            tiles[i] = Add<Rigidbody>("Tile " + i);
            tiles[i].isKinematic = true;
            tiles[i].transform.parent = release.transform;
        }
        Frames(2);
        // After two frames exactly one tile is free, so the tiles are released over several
        // frames, not all at once.
        Assert.Single(tiles, tile => !tile.isKinematic);
        Frames(20);
        Assert.All(tiles, tile => Assert.True(!tile.isKinematic && tile.forces.Count == 1 && tile.name == "Not Kinematic"));
        // The entries still name "Tile 0" to "Tile 2" although every tile ends renamed, so each
        // sound is posted before its tile is renamed. Sorting removes the release order, which the
        // test leaves open.
        Assert.Equal(new[] { "Tile on Tile 0", "Tile on Tile 1", "Tile on Tile 2" }, Posted.OrderBy(e => e));
        Assert.False(release.enabled);
    }

    [Fact]
    public void DestroyObjectGoesOnACollisionOrWhenTold()
    {
        Host.Clear();
        DestroyObject hit = Add<DestroyObject>("Hit"), told = Add<DestroyObject>("Told");
        // The collision hook is sent with no argument. The other object is only flagged, and two
        // frames give both a chance to go.
        hit.gameObject.SendMessage("OnCollisionEnter");
        told.destroy = true;
        Frames(2);
        // The comparison goes through the engine Object's equality, under which a destroyed object
        // reads as null.
        Assert.True(hit.gameObject == null && told.gameObject == null);
    }

    private class SignWatcher : MonoBehaviour
    {
        public bool seen;
        /// <summary>
        /// SendMessage finds receivers by name whatever their access, so this private method still
        /// receives SeeSign's signVisible on the shared object.
        /// </summary>
        private void signVisible() { seen = true; }
    }

    [Fact]
    public void OnceTheSignIsSeenACopyOfTheCameraRisesTowardsItAndSaysSo()
    {
        Host.Clear();
        Camera cam = Scenes.MainCamera(new Vector3(0, 1.6f, 0), new Vector3(0, 1.6f, 1));
        cam.gameObject.AddComponent<MouseLook>();
        GameObject sign = Scenes.Cube("Sign");
        // The sign is five units behind a camera looking along +z, so no corner of its box is in
        // front of the camera.
        sign.transform.position = new Vector3(0, 1.6f, -5);
        SeeSign see = Add<SeeSign>("Director");
        SignWatcher watcher = see.gameObject.AddComponent<SignWatcher>();
        see.cam = cam;
        see.lookAt = sign;
        see.reqVisObjects.Add(sign);
        Frames(2);
        // After two frames the original camera is still the main one, so nothing has started while
        // the sign was behind it.
        Assert.Same(cam, Camera.main);

        sign.transform.position = new Vector3(0, 1.6f, 5);
        // The loop is capped at 2000 frames, so a sequence that never ends fails the assertions
        // instead of hanging the run.
        for (int i = 0; i < 2000 && see.enabled; i++)
        {
            Frames(1);
        }
        Assert.False(cam.enabled);
        // With the original disabled, Camera.main is now the copy. It has risen above 10 and
        // carries no AudioListener.
        Assert.True(Camera.main.transform.position.y > 10 && watcher.seen);
        Assert.Null(Camera.main.GetComponent<AudioListener>());
    }

    [Fact]
    public void ShrinkageScalesAlongItsCurveFromTheInitialOrGivenScale()
    {
        Host.Clear();
        Shrinkage initial = Add<Shrinkage>("Initial"), given = Add<Shrinkage>("Given");
        initial.transform.localScale = new Vector3(2, 2, 2);
        initial.endScale = given.endScale = Vector3.one;
        given.startScaleFromInitial = false;
        given.startScale = new Vector3(4, 4, 4);
        initial.lerp = given.lerp = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        // Both read the curve at 0.5 after six frames: 2 + (1 − 2) × 0.5 = 1.5 from the initial
        // scale, and 4 + (1 − 4) × 0.5 = 2.5 from the given one. The given object's own scale of 1
        // plays no part.
        Frames(6);
        Near(new Vector3(1.5f, 1.5f, 1.5f), initial.transform.localScale);
        Near(new Vector3(2.5f, 2.5f, 2.5f), given.transform.localScale);
    }

    [Fact]
    public void TimeScaleFollowsTheKeysAndTheSliderWithinItsBounds()
    {
        Host.Clear();
        Add<TimeScale>("Clock");
        // Keys stay held across frames until SetKey releases them.
        Host.SetKey(KeyCode.PageUp, true);
        Frames(5);
        Assert.True(Time.timeScale > 1.5f);
        Host.SetKey(KeyCode.PageUp, false);
        Host.SetKey(KeyCode.End, true);
        Frames(1);
        Assert.Equal(1, Time.timeScale);
        Host.SetKey(KeyCode.End, false);
        Host.SetKey(KeyCode.PageDown, true);
        Frames(10);
        // Ten frames of PageDown stop at the lower bound of 0.5. A scale of 9 set from outside is
        // pulled back to the upper bound of 5 within one frame.
        Assert.Equal(0.5f, Time.timeScale);
        Time.timeScale = 9;
        Frames(1);
        Assert.Equal(5, Time.timeScale);
        // A press at the slider's middle (15 pixels below the top of the screen) sets the middle of 0.5 to 5.
        Host.SetMouseButton(0, true);
        Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height - 15, 0);
        Frames(1);
        Assert.Equal(2.75f, Time.timeScale, 3);
    }
}
