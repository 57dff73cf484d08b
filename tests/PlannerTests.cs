/*
 * Drives the planner's Construction and Inventory components with the same space-separated string
 * arguments the page sends. Each test gets a fresh planner scene, because xUnit builds a new
 * instance per test and the constructor builds the scene and a closed room. Helpers look items and
 * walls up by id. Settle pumps Host frames until downloads end, and LastCall parses the numbers of
 * the newest call recorded in Host.PageCalls. Tests then check scene objects, the page calls and
 * log lines Host records, and, through Drag, the mouse-driven moving and turning of placed items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using static GameTests;

/// <summary>
/// The planner's jobs as the page plays them: string arguments to Construction and Inventory in the
/// example's planner scene, around a 6 x 6 room (floor 1, ceiling 2 at 2.4, walls 3 to 6, 0.15 thick).
/// </summary>
public class PlannerTests
{
    private readonly Construction construction;
    private readonly Inventory inventory;

    public PlannerTests()
    {
        // Points the page address at the test output folder before the scene is built.
        Host.PageUrl = new Uri(AppContext.BaseDirectory);
        Dictionary<string, GameObject> page = Scenes.Planner();
        construction = page["Construction"].GetComponent<Construction>();
        inventory = page["Inventory"].GetComponent<Inventory>();
        // Rect arguments are an id, then four corners as x y z in the order topLeft, topRight,
        // bottomLeft, bottomRight (the order ConstructionRect uses below). So floor 1 spans x and
        // z from -3 to 3 at height 0.
        construction.AddFloor(A("1 -3 0 3 3 0 3 -3 0 -3 3 0 -3"));
        construction.AddCeiling(A("2 -3 2.4 3 3 2.4 3 -3 2.4 -3 3 2.4 -3"));
        // Wall arguments are an id, then the inner-wall flag, four corners and the thickness last.
        // Wall 3 lies in the plane z = 3, wall 4 in x = 3, wall 5 in z = -3 and wall 6 in x = -3.
        construction.AddWall(A("3 false -3 2.4 3 3 2.4 3 -3 0 3 3 0 3 0.15"));
        construction.AddWall(A("4 false 3 2.4 3 3 2.4 -3 3 0 3 3 0 -3 0.15"));
        construction.AddWall(A("5 false 3 2.4 -3 -3 2.4 -3 3 0 -3 -3 0 -3 0.15"));
        construction.AddWall(A("6 false -3 2.4 -3 -3 2.4 3 -3 0 -3 -3 0 3 0.15"));
    }

    /// <summary>
    /// Splits on single spaces without dropping empty entries, so a doubled space would yield an
    /// empty argument.
    /// </summary>
    private static string[] A(string args) { return args.Split(' '); }

    /// <summary>
    /// First throws InvalidOperationException when no item has the id, so a missing item fails the
    /// test right here.
    /// </summary>
    private InventoryItem Item(int id) { return inventory.inventory.First(item => item.id == id); }

    /// <summary>
    /// The cast throws InvalidCastException if the id belongs to a floor or ceiling rather than a
    /// wall.
    /// </summary>
    private ConstructedWall Wall(int id) { return (ConstructedWall)construction.constructed.First(obj => obj.id == id); }

    /// <summary>Runs frames, as real time passes, until no download is running, then one more.</summary>
    private void Settle()
    {
        // Stops after 500 rounds even if a download never ends; each round advances 0.1 s of game
        // time and sleeps 2 ms so real file reads can finish.
        for (int i = 0; i < 500 && inventory.inventory.Any(item => item.status == WebStatus.Downloading); i++)
        {
            Host.Frame(0.1f);
            Thread.Sleep(2);
        }
        // This last frame runs even when nothing was downloading.
        Host.Frame(0.1f);
    }

    /// <summary>The numbers of the page's last call, e.g. norlelioItemMoved(10, -1, 0.075, -1, 90).</summary>
    private static void LastCall(string name, params float[] expected)
    {
        string call = Host.PageCalls.Last();
        Assert.StartsWith(name + "(", call);
        // Takes the text after "name(", drops the closing parenthesis, splits on ", " and parses
        // with the invariant culture, so norlelioItemMoved(10, -1, 0.075, -1, 90) gives [10, -1,
        // 0.075, -1, 90].
        float[] actual = call.Substring(name.Length + 1).TrimEnd(')').Split(", ").Select(a => float.Parse(a, CultureInfo.InvariantCulture)).ToArray();
        Assert.Equal(expected.Length, actual.Length);
        for (int i = 0; i < expected.Length; i++)
        {
            // Compares each number after rounding both sides to three decimals.
            Assert.Equal(expected[i], actual[i], 3);
        }
    }

    [Fact]
    public void FloorsAndCeilingsAreSlabsOnTheirLayersWithTheirIds()
    {
        // The floor is the first constructed object because the constructor adds it first.
        ConstructedObject floor = construction.constructed[0];
        Assert.Equal("Floor 1", floor.gameObject.name);
        Assert.Equal(LayerMask.NameToLayer("Floors"), floor.gameObject.layer);
        Assert.Equal(1, floor.gameObject.GetComponent<ObjectIDHolder>().id);
        // Floor corners carry no thickness, yet the mesh is a 0.15 slab, so the floor's top face
        // sits at y 0.075.
        Near(new Vector3(6, 0.15f, 6), floor.mesh.bounds.size);

        ConstructedObject ceiling = construction.AddCeiling(7, new Vector3(0, 3, 1), new Vector3(1, 3, 1), new Vector3(0, 3, 0), new Vector3(1, 3, 0));
        Assert.Equal("Ceiling 7", ceiling.gameObject.name);
        Assert.Equal(LayerMask.NameToLayer("Roofs"), ceiling.gameObject.layer);
        // PositionOf gives the centre of the four corners: x and z run from 0 to 1, so (0.5, 3,
        // 0.5).
        Near(new Vector3(0.5f, 3, 0.5f), construction.PositionOf(7));
    }

    [Fact]
    public void WallsAreSlabsOfTheirThicknessOnTheWallsLayer()
    {
        // This overload takes the thickness second, unlike the string form where it comes last;
        // the 0.3 shows up as the z extent of the bounds.
        ConstructedObject wall = construction.AddWall(8, 0.3f, true, new Vector3(0, 2, 0), new Vector3(2, 2, 0), Vector3.zero, new Vector3(2, 0, 0));
        Assert.Equal("Wall 8", wall.gameObject.name);
        Assert.Equal(LayerMask.NameToLayer("Walls"), wall.gameObject.layer);
        Assert.True(wall.isInnerWall);
        Near(new Vector3(2, 2, 0.3f), wall.mesh.bounds.size);
    }

    [Fact]
    public void AWindowCutsItsHoleAndStandsInItFacingOut()
    {
        // Window 20 goes in wall 3, with a hole at x 0.2, y 0.35, width 0.3 and height 0.4 in the
        // wall's unit square.
        InventoryItem window = construction.AddWindow(A("20 3 0.2 0.35 0.3 0.4 picture.bundle 0 window"));
        Assert.Equal(20, Wall(3).holes.Single().id);
        // The fillings cover the unit square minus the hole, 1 - 0.3 * 0.4 = 0.88.
        Assert.Equal(1 - 0.12f, Wall(3).fillings.Sum(f => f.width * f.height), 4);
        Assert.StartsWith("Placeholder window", window.placeholder.name);
        // Hole centre (0.35, 0.55) maps onto wall 3: x = -3 + 0.35 * 6 = -0.9 and y = 0.55 * 2.4 =
        // 1.32, in the plane z = 3.
        Near(new Vector3(-0.9f, 1.32f, 3), window.placeholder.transform.position);
        Near(Vector3.forward, window.placeholder.transform.forward);
        Settle();
        // Once settled, the bundle's prefab instance replaces the placeholder as the item's
        // object.
        Assert.Equal("Picture(Clone)", window.gameObject.name);
    }

    [Fact]
    public void AHoleInAWallThatIsNotThereOrIsNoWallIsReported()
    {
        // Wall 99 does not exist and id 1 is a floor; both calls return null and add nothing to
        // the inventory.
        Assert.Null(construction.AddWindow(A("22 99 0 0 1 1 picture.bundle")));
        Assert.Null(construction.AddWindow(A("23 1 0 0 1 1 picture.bundle")));
        // Errors are reported under the id of the item being added, not the wall's.
        Assert.Contains("norlelioError(22, \"Unable to find the wall with id 99\")", Host.PageCalls);
        Assert.Contains("norlelioError(23, \"Unable to cast constructed object with id 1 as a wall.\")", Host.PageCalls);
        Assert.Empty(inventory.inventory);
    }

    [Fact]
    public void FillingsCoverTheWallOnceAroundItsHoles()
    {
        ConstructedWall wall = Wall(3);
        wall.AddHole(20, new Rect(0.2f, 0.35f, 0.3f, 0.4f));
        wall.AddHole(21, new Rect(0.6f, 0, 0.2f, 0.8f));
        wall.AddHole(22, new Rect(0, 0.5f, 0.1f, 0.5f));
        // The hole areas are 0.3 * 0.4, 0.2 * 0.8 and 0.1 * 0.5.
        Assert.Equal(1 - 0.12f - 0.16f - 0.05f, wall.fillings.Sum(f => f.width * f.height), 4);
        // The sample points sit at odd multiples of 0.025, never on a hole edge (all multiples of
        // 0.05), so the strict comparisons cannot miss an edge. Exactly one cover per point means
        // the fillings leave no gap and no overlap.
        for (float x = 0.025f; x < 1; x += 0.1f)
        {
            for (float y = 0.025f; y < 1; y += 0.1f)
            {
                int covering = wall.fillings.Count(f => f.xMin < x && x < f.xMax && f.yMin < y && y < f.yMax)
                    + wall.holes.Count(h => h.hole.xMin < x && x < h.hole.xMax && h.hole.yMin < y && y < h.hole.yMax);
                Assert.Equal(1, covering);
            }
        }
    }

    [Fact]
    public void AnOpenableDoorIsToldSoOnceItIsPlaced()
    {
        // The "true" after the bundle marks the door openable; the overload on the next line
        // passes false.
        construction.AddDoor(A("21 4 0.4 0 0.15 0.85 picture.bundle true 0 door"));
        construction.AddDoor(22, 5, new Rect(0.4f, 0, 0.15f, 0.85f), "picture.bundle", "door", false);
        Settle();
        // The extra frame follows Settle before the openable flag is checked on the placed asset.
        Host.Frame(0.1f);
        Assert.StartsWith("Placeholder door", Item(21).placeholder.name);
        Assert.True(Item(21).gameObject.GetComponent<InventoryAsset>().doorIsOpenable);
        Assert.False(Item(22).gameObject.GetComponent<InventoryAsset>().doorIsOpenable);
    }

    [Fact]
    public void RemoveTakesAHoleOutOfItsWallOrTheWallAway()
    {
        ConstructedWall wall = Wall(3);
        construction.AddWindow(A("20 3 0.2 0.35 0.3 0.4 picture.bundle 0 window"));
        // The wall's vertex count with the hole, to compare after the hole is removed.
        int withHole = wall.mesh.vertices.Length;
        construction.Remove(A("20"));
        Assert.Empty(wall.holes);
        Assert.Single(wall.fillings);
        // Removing the only hole leaves a single filling and a smaller mesh.
        Assert.True(wall.mesh.vertices.Length < withHole);

        construction.Remove(A("3"));
        // Unity destroys objects at the end of a frame, so a frame must run before the wall's
        // object compares equal to null.
        Host.Frame(0.1f);
        Assert.False(construction.Exists(3));
        Assert.True(wall.gameObject == null);
    }

    [Fact]
    public void PositionOfAndExistsFindKnownIdsAndReportUnknownOnes()
    {
        inventory.AddFurniture(A("10 1 0.5 1 45 chair.bundle chair"));
        Near(new Vector3(0, 1.2f, 3), construction.PositionOf(3));
        // The item's reported position is at y 0.825, unlike its placeholder, which snaps to the
        // floor top at 0.075.
        Near(new Vector3(1, 0.825f, 1), inventory.PositionOf(10));
        Assert.True(construction.Exists(3) && inventory.Exists(10));

        // Unknown ids give Vector3.zero and false, and each reports an error to the page.
        Assert.Equal(Vector3.zero, construction.PositionOf(98));
        Assert.Equal(Vector3.zero, inventory.PositionOf(99));
        Assert.False(construction.Exists(98) || inventory.Exists(99));
        Assert.Contains("norlelioError(98, \"Position of constructed error: no such constructed object\")", Host.PageCalls);
        Assert.Contains("norlelioError(99, \"Position of inventory error: no such inventory\")", Host.PageCalls);
    }

    [Fact]
    public void ShadowMapSetsTheLightMapOfEveryConstructedObject()
    {
        Texture2D map = new Texture2D(4, 4);
        construction.ShadowMap(map);
        Assert.All(construction.constructed, obj => Assert.Same(map, obj.gameObject.renderer.material.GetTexture("_LightMap")));
    }

    [Fact]
    public void SetUVScaleScalesTheSecondUVSetIntoTheMesh()
    {
        ConstructedObject floor = construction.constructed[0];
        floor.SetUVScale(new Vector2(2, 3));
        // Sets uv to uv2 scaled component by component.
        Assert.Equal(floor.mesh.uv2.Select(uv => Vector2.Scale(uv, new Vector2(2, 3))), floor.gameObject.GetComponent<MeshFilter>().mesh.uv);
        // The fourth uv2 is (1, 1), so it becomes (2, 3).
        Assert.Equal(new Vector2(2, 3), floor.mesh.uv[3]);
    }

    [Fact]
    public void ConstructionRectSavesMapsAndMoves()
    {
        ConstructionRect rect = new ConstructionRect(new Vector3(0, 2, 0), new Vector3(4, 2, 0), Vector3.zero, new Vector3(4, 0, 0));
        // Offset moves every corner, so topRight (4, 2, 0) becomes (4.5, 2, 1).
        ConstructionRect moved = rect.Offset(new Vector3(0.5f, 0, 1));
        string saved = moved.ToSaveString();
        Assert.Equal(moved, ConstructionRect.FromSaveString(saved));
        // The save string must come out the same under a comma-decimal culture, or it would not
        // parse back on another machine.
        WithDecimalComma(() => Assert.Equal(saved, moved.ToSaveString()));
        Near(new Vector3(4.5f, 2, 1), moved.topRight);
        // u runs along the bottom edge and v runs up from it: (0.25 * 4, 0.75 * 2, 0) = (1, 1.5,
        // 0).
        Near(new Vector3(1, 1.5f, 0), rect.UVToPoint(new Vector2(0.25f, 0.75f)));

        ConstructionRect read = new ConstructionRect();
        // The start index 1 skips the leading "x", so the last three numbers, 10 11 12, become
        // bottomRight.
        read.SetFromArr(A("x 1 2 3 4 5 6 7 8 9 10 11 12"), 1);
        Near(new Vector3(10, 11, 12), read.bottomRight);
        // The page writes 1.5 with a dot, whatever the machine's own numbers look like.
        WithDecimalComma(() => read.SetFromArr(A("1.5 2 3 4 5 6 7 8 9 10 11 12"), 0));
        Assert.Equal(1.5f, read.topLeft.x);
        ConstructionRect tooFew = new ConstructionRect();
        // Fewer than twelve numbers leave the rect at its default value and report error -1.
        tooFew.SetFromArr(A("1 2 3"), 0);
        Assert.Equal(default(ConstructionRect), tooFew);
        Assert.StartsWith("norlelioError(-1, \"Set constructed rect from arr failed: to few arguments", Host.PageCalls.Last());
    }

    [Fact]
    public void ItemsSnapToTheFloorTheNearestWallOrTheCeilingAndStartDownloading()
    {
        inventory.AddFurniture(A("10 1 0.5 1 45 chair.bundle chair"));
        inventory.AddOrnament(A("11 0.5 1.5 2 30 picture.bundle"));
        inventory.AddLamp(A("12 0 1 0 0 lamp.bundle sofa"));
        Transform chair = Item(10).placeholder.transform, picture = Item(11).placeholder.transform, lamp = Item(12).placeholder.transform;
        // The chair at height 0.5 drops onto the floor top, 0.075; its 45 becomes a yaw.
        Near(new Vector3(1, 0.075f, 1), chair.position);
        Near(new Vector3(0, 45, 0), chair.eulerAngles);
        // The picture is pulled to wall 3's inner face at 3 - 0.15 / 2 = 2.925, faces into the
        // room along -z, and takes 30 as roll about z.
        Near(new Vector3(0.5f, 1.5f, 2.925f), picture.position);
        Near(-Vector3.forward, picture.forward);
        Assert.Equal(30, picture.eulerAngles.z, 3);
        // The lamp rises to the ceiling's underside, 2.4 - 0.075.
        Near(new Vector3(0, 2.325f, 0), lamp.position);
        Assert.StartsWith("Placeholder chair", chair.name);
        // Only the item given the "chair" type gets a chair placeholder; the others get the
        // generic one.
        Assert.StartsWith("Placeholder generic", picture.name);
        Assert.StartsWith("Placeholder generic", lamp.name);
        // A file read may finish before the coroutine's first check, so a started download may be done already.
        Assert.All(inventory.inventory, item => Assert.Contains(item.status, new[] { WebStatus.Downloading, WebStatus.Completed }));
    }

    [Fact]
    public void InViewItemsStartInFrontOfTheCamera()
    {
        inventory.AddFurnitureInView(A("13 chair.bundle"));
        inventory.AddOrnamentInView(A("14 picture.bundle"));
        inventory.AddLampInView(A("15 lamp.bundle"));
        // Each in-view item keeps the usual snapping: the chair rests on the floor top, the
        // picture on wall 5's inner face facing +z, and the lamp under the ceiling.
        Near(new Vector3(0, 0.075f, -1.5f), Item(13).placeholder.transform.position);
        Near(new Vector3(0, 1.6f, -2.925f), Item(14).placeholder.transform.position);
        Near(Vector3.forward, Item(14).placeholder.transform.forward);
        Near(new Vector3(0, 2.325f, -1.5f), Item(15).placeholder.transform.position);
    }

    [Fact]
    public void StickyFlipsAWallNormalWithNoFloorBeforeItKeepsMissesAndRejectsUntypedItems()
    {
        inventory.AddOrnament(A("11 0.5 1.5 3.5 0 picture.bundle"));
        // A point beyond wall 3, at z 3.5, lands on the wall's outer face at 3 + 0.075 and still
        // faces -z.
        Near(new Vector3(0.5f, 1.5f, 3.075f), Item(11).placeholder.transform.position);
        Near(-Vector3.forward, Item(11).placeholder.transform.forward);

        inventory.AddFurniture(A("10 9 0.5 9 0 chair.bundle"));
        // A point near no floor or wall keeps the position it was given.
        Near(new Vector3(9, 0.5f, 9), Item(10).placeholder.transform.position);

        construction.AddWindow(A("20 3 0.2 0.35 0.3 0.4 picture.bundle 0 window"));
        // A window has no inventory type, so moving it is rejected with an error under its id.
        inventory.MoveItem(A("20 0 1 0 0"));
        Assert.Contains("norlelioError(20, \"Type not recognized: Undefined\")", Host.PageCalls);
    }

    [Fact]
    public void ADownloadPlacesTheBundlesObjectAtItsPlaceholder()
    {
        inventory.AddFurniture(A("10 1 0.5 1 45 chair.bundle chair"));
        inventory.AddLamp(A("12 0 1 0 0 lamp.bundle"));
        Settle();
        InventoryItem chair = Item(10);
        Assert.Equal(WebStatus.Completed, chair.status);
        Assert.Equal("Chair(Clone)", chair.gameObject.name);
        // The clone is parented to the placeholder and placed at its position, while the
        // placeholder's renderer, collider and component are turned off.
        Assert.Same(chair.placeholder.transform, chair.gameObject.transform.parent);
        Near(chair.placeholder.transform.position, chair.gameObject.transform.position);
        Assert.True(chair.gameObject.activeInHierarchy);
        Assert.False(chair.placeholder.renderer.enabled || chair.placeholder.collider.enabled || chair.placeholder.enabled);
        Assert.Equal(10, chair.gameObject.GetComponent<ObjectIDHolder>().id);
        Assert.Equal(LayerMask.NameToLayer("Inventory"), chair.gameObject.layer);
        // The lamp's bundle says userCanMove=false: it goes to the passive layer.
        Assert.Equal(inventory.wallsLayer.value >> 8, Item(12).gameObject.layer);
    }

    [Fact]
    public void APlaceholderShowsLoadingUntilPlacedAndAFailedDownloadIsReported()
    {
        inventory.AddFurniture(A("10 1 0.5 1 45 chair.bundle chair"));
        inventory.AddFurniture(A("16 -2 0.5 -2 0 missing.bundle"));
        // A frame runs before Settle so placeholders draw their labels while the downloads are
        // still running.
        Host.Frame(0.1f);
        Settle();
        InventoryItem failed = Item(16);
        Assert.Equal(WebStatus.Error, failed.status);
        Assert.Contains("missing.bundle", failed.error);
        Assert.StartsWith("norlelioError(16, \"Download of missing.bundle failed: ", Host.PageCalls.Last());
        Assert.Equal(new[] { "Loading..." }, Host.Labels);
        // The failed item's placeholder draws its progress label at the inventory's
        // progressbarOffset.
        Assert.Equal(inventory.progressbarOffset, failed.placeholder.guiOffset);

        // A progression above 1 reads back as 0.
        failed.placeholder.progression = 1.5f;
        Assert.Equal(0, failed.placeholder.progression);
    }

    [Fact]
    public void MoveItemResnapsAndTellsThePageWithTheId()
    {
        inventory.AddFurniture(A("10 1 0.5 1 45 chair.bundle chair"));
        inventory.MoveItem(A("10 -1 1 -1 90"));
        Near(new Vector3(-1, 0.075f, -1), Item(10).placeholder.transform.position);
        // The reported y is the snapped 0.075, not the 1 that was passed in.
        LastCall("norlelioItemMoved", 10, -1, 0.075f, -1, 90);
        // A wall item reports the roll it was given.
        inventory.AddOrnament(A("11 0.5 1.5 2 0 picture.bundle"));
        inventory.MoveItem(A("11 0.5 1.5 2 30"));
        LastCall("norlelioItemMoved", 11, 0.5f, 1.5f, 2.925f, 30);
    }

    [Fact]
    public void RemoveTakesEveryItemWithTheIdAndReportsAnEmptyInventory()
    {
        // Removing from an empty inventory only reports an error.
        inventory.Remove(A("4"));
        Assert.Equal("norlelioError(4, \"Delete failed, no inventory items left\")", Host.PageCalls.Last());

        inventory.AddFurniture(A("4 1 0.5 1 0 chair.bundle"));
        inventory.Remove(A("4"));
        // The sleep and frame give the removed item's running download time to end, so any
        // exception it raised would be in the log.
        Thread.Sleep(100);
        Host.Frame(0.1f);
        Assert.Null(UnityEngine.Object.FindObjectOfType<InventoryAsset>());
        Assert.DoesNotContain(Host.Log, line => line.Contains("Exception"));

        inventory.AddFurniture(A("4 1 0.5 1 0 chair.bundle"));
        inventory.AddFurniture(A("4 2 0.5 1 0 missing.bundle"));
        inventory.AddFurniture(A("5 -1 0.5 1 0 chair.bundle"));
        Settle();
        // Of the two id 4 items, one is placed and one failed; Remove must destroy the placed
        // object and the failed one's placeholder.
        GameObject placed = inventory.inventory[0].gameObject, failedPlaceholder = inventory.inventory[1].placeholder.gameObject;
        inventory.Remove(A("4"));
        Host.Frame(0.1f);
        Assert.Equal(5, inventory.inventory.Single().id);
        Assert.True(placed == null && failedPlaceholder == null);
    }

    [Fact]
    public void OutputPositionReportsAboutOnceASecond()
    {
        inventory.AddFurniture(A("10 1 0.5 1 45 chair.bundle chair"));
        Settle();
        Host.PageCalls.Clear();
        inventory.StartCoroutine(inventory.OutputPosition(Item(10)));
        // Twenty-five frames of 0.1 s cover 2.5 s and yield three reports.
        for (int i = 0; i < 25; i++)
        {
            Host.Frame(0.1f);
        }
        Assert.Equal(3, Host.PageCalls.Count);
        // Positions print with one decimal, so the floor-top height 0.075 appears as 0.1.
        Assert.All(Host.PageCalls, call => Assert.Matches("^norlelioError\\(-3, \"Placeholder chair.*: \\(1.0, 0.1, 1.0\\) : \\(1.0, 0.1, 1.0\\)\"\\)$", call));
    }

    /// <summary>A placed chair whose model stands z-up, so its bundle's rotateNormal is its forward axis (the world's up).</summary>
    private InventoryAsset PlacedChair()
    {
        inventory.AddFurniture(A("10 1 0.5 1 45 chair.bundle chair"));
        Settle();
        return Item(10).gameObject.GetComponent<InventoryAsset>();
    }

    private static void Drag(InventoryAsset asset, Vector3 from, Vector3 to, bool move)
    {
        // The button is held while the asset is picked and updated, then released before the
        // second update; after that the moving tests find the asset disabled.
        Host.SetMouseButton(0, true);
        // move selects moving; false selects turning.
        asset.Picked(from, move, new GameObject("Helper").transform);
        Input.mousePosition = Camera.main.WorldToScreenPoint(to);
        asset.DoUpdate(0);
        Host.SetMouseButton(0, false);
        asset.DoUpdate(0);
        asset.ItemMovedNotification();
    }

    [Fact]
    public void DraggingAnItemMovesItsHierarchyAndTellsThePage()
    {
        InventoryAsset asset = PlacedChair();
        Drag(asset, new Vector3(1, 0.075f, 1), new Vector3(2, 0.075f, 0), true);
        Assert.False(asset.enabled);
        Assert.Null(Item(10).placeholder.transform.parent);
        // The chair lands at the drag target, keeps its 45° yaw, and its placeholder is detached
        // from any parent.
        LastCall("norlelioItemMoved", 10, 2, 0.075f, 0, 45);
    }

    [Fact]
    public void TurningFollowsTheMouseAboutRotateNormalAndWallItemsReportTheirRoll()
    {
        // The start point is at +z from the chair at (1, 0.075, 1) and the end point at +x, so the
        // yaw turns by 90°, from 45 to 135, while the position stays.
        Drag(PlacedChair(), new Vector3(1, 0.075f, 2), new Vector3(2, 0.075f, 1), false);
        LastCall("norlelioItemMoved", 10, 1, 0.075f, 1, 135);

        inventory.AddOrnament(A("11 0.5 1.5 2 30 picture.bundle"));
        Settle();
        Drag(Item(11).gameObject.GetComponent<InventoryAsset>(), Vector3.zero, Vector3.zero, true);
        // A dragged wall item reports its roll, 30, as the last number.
        LastCall("norlelioItemMoved", 11, 0.5f, 1.5f, 2.925f, 30);

        GameObject loose = new GameObject("Loose");
        loose.transform.parent = new GameObject("Shelf").transform;
        Drag(loose.AddComponent<InventoryAsset>(), Vector3.zero, Vector3.zero, true);
        // An asset with no ObjectIDHolder reports id -1 and zeros, and its error names the
        // hierarchy as parent -> child.
        LastCall("norlelioItemMoved", -1, 0, 0, 0, 0);
        Assert.Contains("norlelioError(-1, \"Unable to get ObjectIDHolder id from moved object (Shelf -> Loose)\")", Host.PageCalls);
    }

    [Fact]
    public void ErrorsReachThePageOrOnlyAWarningAndParsingNeverThrows()
    {
        construction.DoError(5, "bad");
        Assert.Equal("norlelioError(5, \"bad\")", Host.PageCalls.Last());
        Assert.Equal("Error: Construction: 5: bad", Host.Log.Last());
        construction.doDebugMessage = false;
        // With doDebugMessage off, DoError only logs a warning; the page's last call is still the
        // earlier error.
        construction.DoError(5, "quiet");
        Assert.Equal("Warning: Construction: 5: quiet", Host.Log.Last());
        Assert.Equal("norlelioError(5, \"bad\")", Host.PageCalls.Last());

        // Parsers return 0 or false on bad input and report it to the page.
        Assert.Equal(2.5f, VMBaseType.ToFloat("2.5"));
        Assert.Equal(0, VMBaseType.ToInt("x"));
        Assert.Equal(0, VMBaseType.ToFloat("a.b"));
        Assert.False(VMBaseType.ToBool("yes"));
        Assert.Equal(new[] { "(x) into an integer", "(a,b) into a float", "(yes) into a boolean" },
            Host.PageCalls.Skip(Host.PageCalls.Count - 3).Select(call => call.Substring(call.IndexOf('(', 20)).TrimEnd(')', '"')));
    }
}
