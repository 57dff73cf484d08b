/*
 * Keeps the scene's list of placed items and the page-facing entry points that add, move, remove
 * and look them up. Each add call parses the string arguments and clones a placeholder prefab,
 * chosen by type, at the given point. It wraps the clone in an InventoryItem that starts its
 * download, appends that item to the inventory array, and then calls Sticky to snap it to a floor,
 * wall or ceiling according to its type. MoveItem reuses the same snapping and reports the
 * resulting pose to the page through norlelioItemMoved. Lookups and removals match on item id, and
 * text that fails to parse is reported through the base class and becomes 0.
 */
using System;
using System.Collections;
using UnityEngine;

public class Inventory : VMBaseType
{
    /// <summary>
    /// Grown and shrunk by copying into a new array on every add or remove; entries stay in
    /// insertion order and ids are not checked for uniqueness.
    /// </summary>
    public InventoryItem[] inventory;

    public GameObject placeholderGeneric;
    public GameObject placeholderChair;
    public GameObject placeholderTable;
    public GameObject placeholderLamp;
    public GameObject placeholderDoor;
    public GameObject placeholderWindow;

    /// <summary>
    /// Layers that Sticky casts against: floors for furniture and for the ornament facing check,
    /// walls for ornaments, roofs for lamps.
    /// </summary>
    public LayerMask floorsLayer;
    public LayerMask wallsLayer;
    public LayerMask roofsLayer;

    /// <summary>
    /// Layer name resolved with LayerMask.NameToLayer and handed to the download.
    /// </summary>
    public string inventoryLayer;

    /// <summary>
    /// How far in front of the main camera the in-view variants place a new item, in world units.
    /// </summary>
    public float inViewDistanceFromCamera = 1f;
    public Vector3 progressbarOffset = new Vector3(-1.25f, 1.75f, 0f);

    /// <summary>
    /// Appends at the end, replacing a null or empty array with a one-element array. Each call
    /// copies the whole array, so adding n items one by one costs O(n²) copies.
    /// </summary>
    protected void AddInventoryItem(InventoryItem item)
    {
        if (inventory == null || inventory.Length == 0)
        {
            inventory = new InventoryItem[1];
            inventory[0] = item;
        }
        else
        {
            InventoryItem[] temp = new InventoryItem[inventory.Length + 1];
            for (int i = 0; i < inventory.Length; i++)
            {
                temp[i] = inventory[i];
            }
            temp[inventory.Length] = item;
            inventory = temp;
        }
    }

    /// <summary>
    /// Removes every entry whose id matches and calls Remove on each one first. An unknown id
    /// changes nothing and reports nothing, while an empty inventory reports an error.
    /// </summary>
    protected void RemoveInventoryItem(int itemID)
    {
        if (inventory == null || inventory.Length == 0)
        {
            DoError(itemID, "Delete failed, no inventory items left");
            return;
        }

        for (int i = 0; i < inventory.Length; i++)
        {
            if (inventory[i].id == itemID)
            {
                inventory[i].Remove();

                InventoryItem[] temp = new InventoryItem[inventory.Length - 1];
                int s = 0;
                for (int j = 0; j < i; j++)
                {
                    temp[s++] = inventory[j];
                }
                for (int j = i+1; j < inventory.Length; j++)
                {
                    temp[s++] = inventory[j];
                }
                inventory = temp;
                // Steps back because the next entry has shifted into slot i. Without this it would
                // be skipped, so with ids [4, 4] the second 4 would stay behind.
                i--;
            }
        }
    }

    /// <summary>
    /// Builds, registers and returns a new item but leaves its type and snapping to the caller. It
    /// needs at least six arguments; the seventh is optional.
    /// </summary>
    public InventoryItem AddInventory(string[] args)
    {
        // args[0] = id
        // args[1] = x
        // args[2] = y
        // args[3] = z
        // args[4] = rot
        // args[5] = Download URL
        // args[6] = placeholder type

        // A missing or unrecognized type tag falls back to the generic placeholder.
        GameObject placeholder = GetPlaceholder( (args.Length >= 7) ? args[6] : "generic");
        placeholder = Instantiate(placeholder) as GameObject;

        // Appends the current time to the clone's name, so several clones of one prefab can be
        // told apart in error messages and in OutputPosition.
        placeholder.name = placeholder.name + " " + Time.time;

        placeholder.transform.position = new Vector3( ToFloat(args[1]), ToFloat(args[2]), ToFloat(args[3]) );

        InventoryItem item = new InventoryItem();
        item.id = ToInt(args[0]);
        item.currentRotation = ToFloat(args[4]);
        item.placeholder = placeholder.GetComponent(typeof(Placeholder)) as Placeholder;
        // Starts the download from the URL argument. The item keeps the placeholder, so snapping
        // and moves can act on it while loading.
        item.DownloadInventory(args[5], progressbarOffset, LayerMask.NameToLayer(inventoryLayer), wallsLayer.value >> 8);

        AddInventoryItem(item);

        return item;
    }

    private GameObject GetPlaceholder(string tag)
    {
        if (tag == "table")
        {
            return placeholderTable;
        }

        if (tag == "chair")
        {
            return placeholderChair;
        }

        if (tag == "lamp")
        {
            return placeholderLamp;
        }

        if (tag == "window")
        {
            return placeholderWindow;
        }

        if (tag == "door")
        {
            return placeholderDoor;
        }

        return placeholderGeneric;
    }

    /// <summary>
    /// The type must be set before Sticky runs, because Sticky chooses its snapping rule from it.
    /// </summary>
    public void AddFurniture(string[] args)
    {
        InventoryItem item = AddInventory(args);
        item.type = InventoryType.Furniture;

        Sticky(item);
    }

    public void AddFurnitureInView(string[] args)
    {
        DoDebug("Add furniture in view called");
        AddInventoryInView(args, InventoryType.Furniture);
    }

    public void AddOrnament(string[] args)
    {
        DoDebug("Add ornament called");

        InventoryItem item = AddInventory(args);
        item.type = InventoryType.Ornament;

        Sticky(item);
    }

    public void AddOrnamentInView(string[] args)
    {
        DoDebug("Add ornament in view called");
        AddInventoryInView(args, InventoryType.Ornament);
    }

    public void AddLamp(string[] args)
    {
        DoDebug("Add lamp called");

        InventoryItem item = AddInventory(args);
        item.type = InventoryType.Lamp;

        Sticky(item);
    }

    public void AddLampInView(string[] args)
    {
        DoDebug("Add lamp in view called");
        AddInventoryInView(args, InventoryType.Lamp);
    }

    /// <summary>
    /// Takes only an id and a URL (args[0], args[1]) and rebuilds the six-field layout with a
    /// position in front of the camera and rotation 0. With no seventh field, the generic
    /// placeholder is used. Example: a camera at (0, 1.6, 0) looking along +z with distance 1 gives
    /// (0, 1.6, 1).
    /// </summary>
    protected void AddInventoryInView(string[] args, InventoryType type)
    {
        string[] copy = new string[6];
        copy[0] = args[0];
        copy[5] = args[1];

        Vector3 pos = Camera.main.transform.position + (Camera.main.transform.forward * inViewDistanceFromCamera);

        // Coordinates are turned back into text so the regular add path can parse them with
        // ToFloat.
        copy[1] = pos.x + "";
        copy[2] = pos.y + "";
        copy[3] = pos.z + "";
        copy[4] = "0";

        if (type == InventoryType.Furniture)
        {
            AddFurniture(copy);
        }
        else if (type == InventoryType.Ornament)
        {
            AddOrnament(copy);
        }
        else if (type == InventoryType.Lamp)
        {
            AddLamp(copy);
        }
    }

    /// <summary>
    /// Snaps a placeholder to the surface its type belongs on and applies currentRotation. For
    /// furniture and lamps a missed cast leaves the position unchanged.
    /// </summary>
    protected void Sticky(InventoryItem item)
    {
        switch (item.type)
        {
            case InventoryType.Furniture:

                Vector3 floorPoint = Vector3.zero;

                // Casts down from one unit above the current point, so an item resting on or
                // slightly sunk into the floor still finds it.
                if (RaycastSimple(
                    item.placeholder.transform.position + Vector3.up,
                    -Vector3.up, out floorPoint,
                    floorsLayer))
                {
                    item.placeholder.transform.position = floorPoint;
                }

                // Floor items only turn about the vertical axis.
                item.placeholder.transform.eulerAngles = new Vector3(0, item.currentRotation, 0);

                break;
            case InventoryType.Ornament:

                Vector3 loc = item.placeholder.transform.position;

                // Directions that miss keep a point far above the scene, so they lose the
                // nearest-hit comparison below.
                Vector3 pos1 = Vector3.up * 10000009f;
                Vector3 nor1 = Vector3.forward;
                Vector3 pos2 = Vector3.up * 10000009f;
                Vector3 nor2 = Vector3.forward;
                Vector3 pos3 = Vector3.up * 10000009f;
                Vector3 nor3 = Vector3.forward;
                Vector3 pos4 = Vector3.up * 10000009f;
                Vector3 nor4 = Vector3.forward;

                RaycastHit hit;
                // Four horizontal casts along +z, -z, +x and -x, each starting 0.01 behind the
                // point so a wall the point already touches is still hit.
                if (Physics.Raycast(loc - (Vector3.forward * 0.01f), Vector3.forward, out hit, Mathf.Infinity, wallsLayer.value))
                {
                    pos1 = hit.point;
                    nor1 = hit.normal;
                }
                if (Physics.Raycast(loc + (Vector3.forward * 0.01f), -Vector3.forward, out hit, Mathf.Infinity, wallsLayer.value))
                {
                    pos2 = hit.point;
                    nor2 = hit.normal;
                }
                if (Physics.Raycast(loc - (Vector3.right * 0.01f), Vector3.right, out hit, Mathf.Infinity, wallsLayer.value))
                {
                    pos3 = hit.point;
                    nor3 = hit.normal;
                }
                if (Physics.Raycast(loc + (Vector3.right * 0.01f), -Vector3.right, out hit, Mathf.Infinity, wallsLayer.value))
                {
                    pos4 = hit.point;
                    nor4 = hit.normal;
                }

                // Keeps the nearest of the four hits by squared distance. Example: a hit 0.5 away
                // on +z and one 2 away on -x give the +z hit and its normal.
                float dist = (loc - pos1).sqrMagnitude;
                Vector3 nor = nor1;
                Vector3 pos = pos1;

                if (dist > (loc - pos2).sqrMagnitude)
                {
                    pos = pos2;
                    nor = nor2;
                    dist = (loc - pos2).sqrMagnitude;
                }

                if (dist > (loc - pos3).sqrMagnitude)
                {
                    pos = pos3;
                    nor = nor3;
                    dist = (loc - pos3).sqrMagnitude;
                }

                if (dist > (loc - pos4).sqrMagnitude)
                {
                    nor = nor4;
                    pos = pos4;
                }

                // A wall's hit normal can point to either side. If no floor lies below a point one
                // unit along the normal, that side is taken to face away from the room and the
                // normal is flipped.
                if (!Physics.Raycast(pos + nor, -Vector3.up, Mathf.Infinity, floorsLayer.value))
                {
                    nor = -nor;
                }

                item.placeholder.transform.position = pos;
                // Points the item's forward axis out of the wall, then rolls it about that axis by
                // currentRotation. This is why wall items report their rotation as the z angle.
                item.placeholder.transform.LookAt(pos + nor);
                item.placeholder.transform.Rotate(Vector3.forward, item.currentRotation);

                break;

            case InventoryType.Lamp:

                Vector3 ceilingPoint = Vector3.zero;

                // Mirror of the floor case: casts up from one unit below onto the roofs layer.
                if (RaycastSimple(
                    item.placeholder.transform.position - Vector3.up,
                    Vector3.up, 
                    out ceilingPoint,
                    roofsLayer))
                {
                    item.placeholder.transform.position = ceilingPoint;
                }

                item.placeholder.transform.eulerAngles = new Vector3(0, item.currentRotation, 0);
                
                break;

            default:
                DoError(item.id, "Type not recognized: " + item.type);
                break;
        }
    }

    /// <summary>
    /// Coroutine that never ends on its own. About once per second it reports, through DoError with
    /// id -3, the placeholder's position, plus the loaded object's position once that exists.
    /// </summary>
    public IEnumerator OutputPosition(InventoryItem item)
    {
        float lasttime = Time.time;
        while(true){
        if(lasttime < Time.time){
            lasttime = Time.time+1;
            if(item.gameObject == null)
                DoError(-3, item.placeholder.name + ": " + item.placeholder.gameObject.transform.position);
            else
                DoError(-3, item.placeholder.name + ": " + item.placeholder.gameObject.transform.position + " : " +  item.gameObject.transform.position);
        }
        yield return 1;
        }
    }

    /// <summary>
    /// Moves every item with the given id to the parsed pose and re-snaps it. It then reports the
    /// snapped position and yaw (a wall item's roll), so the page learns where snapping actually put the item.
    /// </summary>
    public void MoveItem(string[] args)
    {
        int id = ToInt(args[0]);
        Vector3 pos = new Vector3(ToFloat(args[1]), ToFloat(args[2]), ToFloat(args[3]));
        float rot = ToFloat(args[4]);

        foreach (InventoryItem item in inventory)
        {
            if (item.id == id)
            {
                item.placeholder.transform.position = pos;
                item.currentRotation = rot;
                Sticky(item);
                
                Application.ExternalCall("norlelioItemMoved", item.id, item.placeholder.transform.position.x, item.placeholder.transform.position.y, item.placeholder.transform.position.z, item.type == InventoryType.Ornament ? item.placeholder.transform.localEulerAngles.z : item.placeholder.transform.localEulerAngles.y);
            }
        }
        
    }

    public void Remove(string[] args)
    {
        DoDebug("Remove called");

        RemoveInventoryItem(ToInt(args[0]));
    }

    public void IdentifyRoom(string[] args)
    {
        DoDebug("Identify room called");
    }

    /// <summary>
    /// Returns a point 0.75 units above the placeholder. For an unknown id it reports an error and
    /// returns Vector3.zero, which callers cannot tell apart from a real position at the origin.
    /// </summary>
    public Vector3 PositionOf(int id)
    {
        foreach (InventoryItem item in inventory)
        {
            if (item.id == id)
            {
                return item.placeholder.transform.position + (Vector3.up * 0.75f);
            }
        }

        DoError(id, "Position of inventory error: no such inventory");
        return Vector3.zero;
    }

    /// <summary>
    /// Linear scan by id.
    /// </summary>
    public bool Exists(int id)
    {
        foreach (InventoryItem item in inventory)
        {
            if (item.id == id)
            {
                return true;
            }
        }

        return false;
    }

}
