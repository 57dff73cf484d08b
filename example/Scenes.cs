/*
 * The scenes that Unity would load for the project's scripts, built in code on the engine stand-in
 * (scenes are not written; art is blank): the planner's scene, which the page drives, and a level
 * loaded from a saved room, with its shrinking walls and its player.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Scenes
{
    public static int Mask(string layer)
    {
        return 1 << LayerMask.NameToLayer(layer);
    }

    /// <summary>A unit cube with a mesh, a renderer and a box collider.</summary>
    public static GameObject Cube(string name)
    {
        GameObject go = new GameObject(name);
        Vector3[] corners = new Vector3[8];
        for (int i = 0; i < 8; i++)
        {
            corners[i] = new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
        }
        Mesh mesh = new Mesh();
        mesh.vertices = corners;
        mesh.triangles = new int[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
        go.AddComponent<MeshFilter>().mesh = mesh;
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = name };
        go.AddComponent<BoxCollider>();
        return go;
    }

    public static Camera MainCamera(Vector3 position, Vector3 lookAt)
    {
        GameObject go = new GameObject("Main Camera");
        go.transform.position = position;
        go.transform.LookAt(lookAt);
        go.AddComponent<AudioListener>();
        return go.AddComponent<Camera>();
    }

    /// <summary>Construction with its wall prefab (mesh, renderer and mesh collider) and layers.</summary>
    public static Construction BuildConstruction()
    {
        GameObject wall = new GameObject("Wall");
        wall.AddComponent<MeshFilter>();
        wall.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = "Plaster" };
        wall.AddComponent<MeshCollider>();
        Construction construction = new GameObject("Construction").AddComponent<Construction>();
        construction.wallPrefab = Host.Prefab(wall);
        construction.floorsLayer = Mask("Floors");
        construction.wallsLayer = Mask("Walls");
        construction.roofsLayer = Mask("Roofs");
        return construction;
    }

    /// <summary>Inventory with a placeholder prefab (Placeholder on a box) for each type tag.</summary>
    public static Inventory BuildInventory()
    {
        Inventory inventory = new GameObject("Inventory").AddComponent<Inventory>();
        inventory.placeholderGeneric = Placeholder("generic");
        inventory.placeholderChair = Placeholder("chair");
        inventory.placeholderTable = Placeholder("table");
        inventory.placeholderLamp = Placeholder("lamp");
        inventory.placeholderDoor = Placeholder("door");
        inventory.placeholderWindow = Placeholder("window");
        inventory.floorsLayer = Mask("Floors");
        inventory.wallsLayer = Mask("Walls");
        inventory.roofsLayer = Mask("Roofs");
        inventory.inventoryLayer = "Inventory";
        return inventory;
    }

    private static GameObject Placeholder(string type)
    {
        GameObject box = Cube("Placeholder " + type);
        box.AddComponent<Placeholder>();
        return Host.Prefab(box);
    }

    /// <summary>A new planner scene: the main camera, Construction and Inventory, by the names the page calls them.</summary>
    public static Dictionary<string, GameObject> Planner()
    {
        Host.Clear();
        MainCamera(new Vector3(0, 1.6f, -2.5f), new Vector3(0, 1.6f, 0));
        Dictionary<string, GameObject> page = new Dictionary<string, GameObject>();
        page["Construction"] = BuildConstruction().gameObject;
        page["Inventory"] = BuildInventory().gameObject;
        return page;
    }

    public class Level
    {
        public Construction construction;
        public ShrinkingRoomConstructor room;
        public PlayerScript player;
        public Blur blur;
    }

    /// <summary>
    /// A new level: the saved room loaded through ShrinkingRoomConstructor.Load, each wall closing in
    /// on the room's centre under a SpeedupShrinking, and the player standing in the middle.
    /// </summary>
    public static Level BuildLevel(string saved)
    {
        Host.Clear();
        Level level = new Level();

        GameObject player = new GameObject("Player");
        player.transform.position = new Vector3(0, 1, 0);
        player.AddComponent<CharacterController>();
        level.player = player.AddComponent<PlayerScript>();
        level.player.wallsLayer = Mask("Walls");
        Camera cam = MainCamera(new Vector3(0, 1.7f, 0), new Vector3(0, 1.7f, 1));
        cam.transform.parent = player.transform;
        level.blur = cam.gameObject.AddComponent<Blur>();
        BlurBeforeDeath blurBeforeDeath = player.AddComponent<BlurBeforeDeath>();
        blurBeforeDeath.theBlur = level.blur;
        blurBeforeDeath.player = level.player;
        Death death = player.AddComponent<Death>();
        death.source = new GameObject("Light").AddComponent<Light>();
        death.intensity = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));

        level.construction = BuildConstruction();
        level.room = new GameObject("Room").AddComponent<ShrinkingRoomConstructor>();
        level.room.constructor = level.construction;
        level.room.wallSettings.door = Door();
        level.room.wallSettings.window = Window();
        level.room.wallSettings.applicableMaterials = new PickableMaterial[] { Material("Brick", 512) };
        level.room.floorSettings.applicableMaterials = new PickableMaterial[] { Material("Oak", 256) };
        Furniture table = new Furniture();
        table.text = "Table";
        table.prefab = new GameObject[] { Host.Prefab(Cube("Table")) };
        level.room.floorSettings.furniture = new Furniture[] { table };
        level.room.Load(saved);

        Transform root = null;
        Vector3 centre = Vector3.zero;
        foreach (ConstructedObject obj in level.construction.constructed)
        {
            if (obj.type == ConstructionType.Floor)
            {
                root = obj.gameObject.transform;
                centre = obj.position;
            }
        }
        foreach (ConstructedObject obj in level.construction.constructed)
        {
            if (obj.type == ConstructionType.Wall)
            {
                TranslateWall translate = new GameObject("Shrink " + obj.id).AddComponent<TranslateWall>();
                translate.transform.parent = obj.gameObject.transform;
                Vector3 inwards = centre - obj.position;
                inwards.y = 0;
                translate.direction = inwards.normalized * 0.5f;
                translate.speed = new AnimationCurve(new Keyframe(0, 1));
            }
        }
        new GameObject("Shrinking").AddComponent<SpeedupShrinking>().root = root;
        return level;
    }

    /// <summary>A window prefab: Window and its pane, 1 wide and 0.8 high about the window's place.</summary>
    private static GameObject Window()
    {
        GameObject window = new GameObject("Window");
        GameObject pane = Cube("Pane");
        pane.transform.parent = window.transform;
        pane.transform.localScale = new Vector3(1f, 0.8f, 0.05f);
        return Host.Prefab(window);
    }

    /// <summary>A pickable material of that name, with a blank square texture of that size.</summary>
    private static PickableMaterial Material(string name, int size)
    {
        PickableMaterial pickable = new PickableMaterial();
        pickable.text = name;
        pickable.material = new Material[] { new Material { name = name, mainTexture = new Texture2D(size, size) } };
        return pickable;
    }

    /// <summary>A door prefab: Door, its frame, and the leaf that an open door hides.</summary>
    private static GameObject Door()
    {
        GameObject door = new GameObject("Door");
        GameObject frame = new GameObject("Frame");
        frame.transform.parent = door.transform;
        GameObject leaf = Cube("Leaf");
        leaf.transform.parent = frame.transform;
        leaf.transform.localPosition = new Vector3(0, 1, 0);
        leaf.transform.localScale = new Vector3(0.9f, 2f, 0.05f);
        return Host.Prefab(door);
    }
}
