/*
 * Keeps the list of built floors, ceilings and walls and turns string argument arrays into them.
 * Each typed Add method packs its values into the layout the string overload parses, so both paths
 * share one parser. Each object is instantiated from wallPrefab, meshed and appended to
 * constructed. Windows and doors are holes added to an existing wall with an inventory item seated
 * in the hole; lookups, removal and shadow maps walk constructed by id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Construction : VMBaseType {
    public GameObject[] tables;
    public GUIStyle style;
    public GUIStyle style2;
    public GameObject wallPrefab;
    public LayerMask floorsLayer, wallsLayer, roofsLayer;
    public ConstructedObject[] constructed;
    private Rect[] rects;

    /// <summary>
    /// Appends by copying into an array one longer, so constructed stays in insertion order, which
    /// Remove scans from the end.
    /// </summary>
    protected void AddToList(ConstructedObject obj) {
        if (constructed == null || constructed.Length == 0) {
            constructed = new ConstructedObject[1];
            constructed[0] = obj;
        } else {
            ConstructedObject[] newArr = new ConstructedObject[constructed.Length + 1];
            for (int i = 0; i < constructed.Length; i++) {
                newArr[i] = constructed[i];
            }
            newArr[constructed.Length] = obj;
            constructed = newArr;
        }
    }

    /************/
    /** Floors **/
    /************/
    public ConstructedObject AddFloor(int id, Vector3 corner1, Vector3 corner2, Vector3 corner3, Vector3 corner4) {
        // Layout: [0] id, then x, y, z of the four corners in [1..12].
        return AddFloor( new string[]{id.ToString(), corner1.x.ToString(), corner1.y.ToString(), corner1.z.ToString(), corner2.x.ToString(), corner2.y.ToString(), corner2.z.ToString(), corner3.x.ToString(), corner3.y.ToString(), corner3.z.ToString(), corner4.x.ToString(), corner4.y.ToString(), corner4.z.ToString()});
    }
    public ConstructedObject AddFloor(string[] args) {
        DoDebug("Add floor called");
        /** setup arguments **/
        ConstructedObject obj = AddPlane (ConstructionType.Floor, args);
        obj.type = ConstructionType.Floor;
        obj.gameObject.name = "Floor " + args[0];
        obj.gameObject.layer = LayerMask.NameToLayer("Floors");

        return obj;
    }

    /************/
    /** Ceiling **/
    /************/
    public ConstructedObject AddCeiling(int id, Vector3 corner1, Vector3 corner2, Vector3 corner3, Vector3 corner4) {
        return AddCeiling( new string[]{id.ToString(), corner1.x.ToString(), corner1.y.ToString(), corner1.z.ToString(), corner2.x.ToString(), corner2.y.ToString(), corner2.z.ToString(), corner3.x.ToString(), corner3.y.ToString(), corner3.z.ToString(), corner4.x.ToString(), corner4.y.ToString(), corner4.z.ToString()});
    }
    public ConstructedObject AddCeiling(string[] args) {
        DoDebug("Add ceiling called");
        ConstructedObject obj = AddPlane (ConstructionType.Ceiling, args);
        obj.type = ConstructionType.Ceiling;
        obj.gameObject.name = "Ceiling "+args[0];
        obj.gameObject.layer = LayerMask.NameToLayer("Roofs");
        return obj;
    }

    /************/
    /** Planes **/
    /************/
    protected ConstructedObject AddPlane ( ConstructionType type, string[] args ) {
        // SetFromArr reads the corners from index 1 on; BuildMesh runs after gameObject is
        // assigned, and the object joins constructed last.
        ConstructedObject plane = new ConstructedObject();
        plane.id = ToInt(args[0]);
        plane.type = type;
        plane.rect = new ConstructionRect();
        plane.rect.SetFromArr(args, 1);
        plane.uvScale = new Vector2(1,1);

        GameObject obj = Instantiate(wallPrefab) as GameObject;
        plane.gameObject = obj;

        plane.BuildMesh();

        AddToList (plane);

        return plane;
    }

    /***********/
    /** Walls **/
    /***********/
    public ConstructedObject AddWall(int id, float thickness, bool isInnerWall, Vector3 corner1, Vector3 corner2, Vector3 corner3, Vector3 corner4) {
        // Layout: [0] id, [1] inner flag as "true" or "false", [2..13] corners, [14] thickness.
        return AddWall(new string[]{id.ToString(), (isInnerWall?"true":"false"), corner1.x.ToString(), corner1.y.ToString(), corner1.z.ToString(), corner2.x.ToString(), corner2.y.ToString(), corner2.z.ToString(), corner3.x.ToString(), corner3.y.ToString(), corner3.z.ToString(), corner4.x.ToString(), corner4.y.ToString(), corner4.z.ToString(), thickness.ToString()});
    }
    public ConstructedObject AddWall(string[] args) {
        DoDebug("Add wall called");
        ConstructedWall wall = new ConstructedWall();
        wall.id = ToInt(args[0]);
        wall.thickness = ToFloat(args[14]);
        wall.isInnerWall = ToBool(args[1]);
        wall.rect = new ConstructionRect();
        wall.rect.SetFromArr(args, 2);
        wall.uvScale = new Vector2(1,1);
        wall.type = ConstructionType.Wall;

        GameObject obj = Instantiate(wallPrefab) as GameObject;
        obj.name = "Wall "+args[0];
        wall.gameObject = obj;
        wall.gameObject.layer = LayerMask.NameToLayer("Walls");

        // A new wall has no holes yet, so this first build takes the base path.
        wall.BuildMesh();

        AddToList (wall);
        return wall;
    }

    /***********/
    /** Holes **/
    /***********/
    public InventoryItem AddWindow(string[] args) {
        // Layout: [0] hole id, [1] wall id, [2..5] x, y, width, height in the wall's 0..1 space,
        // [6] url, [7] not read here, [8] optional placeholder type, "generic" when fewer than
        // nine entries.
        int holeid = ToInt(args[0]);
        int wallid = ToInt(args[1]);
        Rect rect = new Rect(ToFloat(args[2]), ToFloat(args[3]), ToFloat(args[4]), ToFloat(args[5]));
        string url = args[6];
        string placeholderType = (args.Length >= 9 ? args[8] : "generic");
        return AddWindow(holeid, wallid, rect, url, placeholderType);
    }

    /// <summary>
    /// Finds the first wall with wallid, cuts the hole (rebuilding its mesh), creates the inventory
    /// item at the hole centre, seats its placeholder and returns the item. An object with the id
    /// that is not a wall reports a cast error and the search continues, so that case also ends
    /// with the not-found error; null is returned on any failure.
    /// </summary>
    public InventoryItem AddWindow(int windowid, int wallid, Rect rect, string url, string placeholderType) {
        bool success = false;
        foreach ( ConstructedObject obj in constructed ) {
            if ( obj.id == wallid ) {
                ConstructedWall wall = obj as ConstructedWall;
                if ( wall == null ) {
                    DoError(windowid, "Unable to cast constructed object with id "+wallid+" as a wall.");
                } else {
                    success = true;
                    Vector3 center = wall.AddHole(windowid, rect);
                    InventoryItem window = pInventory.AddInventory(new string[]{string.Empty+windowid, center.x+"", center.y+"", center.z+"", "0", url, placeholderType});
                    wall.AddWindowObject(windowid, window);
                    // rects receives the wall's fillings whose width plus height exceeds 0.01,
                    // scaled from 0..1 to 0..100, e.g. xMin 0.25 becomes 25; counting first sizes
                    // the array exactly.
                    int fillQuantity = 0;
                    foreach ( Rect filling in wall.fillings ) {
                        if ( filling.width + filling.height > 0.01f ) {
                            fillQuantity ++;
                        }
                    }

                    rects = new Rect[fillQuantity];
                    fillQuantity = 0;
                    foreach ( Rect filling in wall.fillings ) {
                        if ( filling.width + filling.height > 0.01f ) {
                            rects[fillQuantity] = filling;
                            rects[fillQuantity].xMin *= 100;
                            rects[fillQuantity].xMax *= 100;
                            rects[fillQuantity].yMin *= 100;
                            rects[fillQuantity++].yMax *= 100;
                        }
                    }
                    return window;
                }
            }
        }
        if ( !success ) {
            DoError(windowid, "Unable to find the wall with id "+wallid);
        }
        return null;
    }

    public void AddDoor(int doorId, int wallId, Rect rect, string url, string placeholderType, bool openable) {
        AddDoor(new string[]{doorId.ToString(), wallId.ToString(), rect.x.ToString(), rect.y.ToString(), rect.width.ToString(), rect.height.ToString(), url, (openable?"true":"false"), "0 0 0", placeholderType});
    }
    public void AddDoor(string[] args) {
        // Strips index 7 (openable) so the rest matches AddWindow's layout: in the typed
        // overload's order, "0 0 0" moves from [8] to [7] and placeholderType from [9] to [8],
        // where AddWindow reads it.
        string[] actual = new string[args.Length - 1];
        int pos = 0;
        for ( int i = 0; i < args.Length; i ++ ) {
            if ( i != 7 ) {
                actual[pos++] = args[i];
            }
        }

        InventoryItem door = AddWindow(actual);

        // openable is read from the unstripped args, and only a true value starts the coroutine.
        if ( door != null ) {
            bool openable = ToBool(args[7]);
            if ( openable ) {
                StartCoroutine( TellDoorItsOpenable(door, openable) );
            }
        }
    }

    /// <summary>
    /// Waits frame by frame for the door's model to exist, then polls each frame for its
    /// InventoryAsset, stopping if the model disappears, and passes the flag on once found. The do
    /// loop yields at least once even when the component is there straight away.
    /// </summary>
    private IEnumerator TellDoorItsOpenable ( InventoryItem door, bool openable ) {
        while ( door.gameObject == null ) {
            yield return 1;
        }
        InventoryAsset ia = null;
        do {
            ia = door.gameObject.GetComponent(typeof(InventoryAsset)) as InventoryAsset;
            yield return 1;
        } while ( ia == null && door != null && door.gameObject != null);

        if ( ia != null ) {
            ia.DoorOpenable(openable);
        }
    }

    public void IdentifyRoom(string[] args) {
        DoDebug("Identify room not implemented yet");
    }

    /// <summary>
    /// Returns the position of the first object with this id; on a miss it reports the error and
    /// returns Vector3.zero.
    /// </summary>
    public Vector3 PositionOf(int id) {
        foreach ( ConstructedObject obj in constructed ) {
            if ( obj.id == id ) {
                return obj.position;
            }
        }

        DoError(id, "Position of constructed error: no such constructed object");
        return Vector3.zero;
    }

    public bool Exists (int id) {
        foreach ( ConstructedObject obj in constructed ) {
            if ( obj.id == id ) {
                return true;
            }
        }
        return false;
    }

    public void Remove (string[] args) {
        int id = ToInt(args[0]);
        Remove (id);
    }

    /// <summary>
    /// Scans a copy from the newest entry back. An object whose own id matches is told to remove it
    /// and dropped from the list; otherwise each object is asked to remove the id from its
    /// contents, such as a wall's holes, and the first that reports success ends the scan. The
    /// array is replaced only when an object was dropped.
    /// </summary>
    public void Remove (int id) {
        List<ConstructedObject> newConstructed = new List<ConstructedObject>();
        newConstructed.AddRange(constructed);

        for ( int i = newConstructed.Count - 1; i >= 0; i -- ) {
            if ( newConstructed[i].id == id ) {
                newConstructed[i].Remove(id);
                newConstructed.RemoveAt(i);
                break;
            } else {
                if ( newConstructed[i].Remove ( id )) {
                    break;
                }
            }
        }

        if ( newConstructed.Count != constructed.Length ) {
            constructed = newConstructed.ToArray();
        }
    }

    /** Shadow map **/
    public void ShadowMap ( Texture2D shadowmap ) {
        foreach ( ConstructedObject obj in constructed ) {
            if ( obj != null ) {
                obj.ShadowMap(shadowmap);
            }
        }
    }
}
