/*
 * Rebuilds a saved room from XML through the Construction component. Load reads the top-level co
 * elements. LoadCo builds each one as a wall, or as a floor with a ceiling raised by the wall
 * height, applies a named material and registers it in constructedObjects. It then recurses into
 * nested co and obj nodes and recomputes UVs. LoadObj places doors, windows and furniture, cutting
 * a hole in the parent wall for doors and windows. LoadIt, run from the editor via the load flag,
 * moves the top-level pieces so the bottom centre of all their renderers sits at the origin.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

public class ShrinkingRoomConstructor : MonoBehaviour {
    public Construction constructor;
    public GameObject door;
    public TextAsset level;
    public bool load = false;
    /// <summary>
    /// Kept at one more than the highest id seen in any co or obj node, so it is always past every
    /// loaded id.
    /// </summary>
    private int id = 0;

    public WallSettings wallSettings;
    public FloorSettings floorSettings;

    /// <summary>
    /// Wall-side data: the materials and furniture prefabs searched by name on load, the door and
    /// window prefabs, the UV scale and offset, and the thickness and height used for walls and for
    /// ceiling placement.
    /// </summary>
    [System.Serializable]
    public class WallSettings {
        public bool isInner = false;
        public Texture2D icon;
        public PickableMaterial[] applicableMaterials;
        public Furniture[] furniture;
        public GameObject door;
        public GameObject window;
        public Vector2 uvScale = Vector2.one * 0.5f;
        public Vector2 uvOffset = Vector2.zero;

        public float thickness = 0.1f;
        public float height = 2.4f;

        /// <summary>
        /// Furniture found in the wall furniture list is recorded here by LoadObj.
        /// </summary>
        public List<Transform> created = new List<Transform>();
    }
    [System.Serializable]
    public class FloorSettings {
        public PickableMaterial[] applicableMaterials;
        public Furniture[] furniture;
        public Vector2 uvScale = Vector2.one * 0.5f;
        public Vector2 uvOffset = Vector2.zero;

        [HideInInspector]
        public List<Transform> created = new List<Transform>();
    }

    /// <summary>
    /// Holds every piece built by LoadCo, keyed by its transform. LoadObj looks up its parent here
    /// to find the wall to cut, and LoadIt uses it for bounds and recentering.
    /// </summary>
    Dictionary<Transform, ConstructedObject> constructedObjects = new Dictionary<Transform, ConstructedObject>();

    /// <summary>
    /// Texture size in pixels that the UV scale is relative to. A 512x512 texture with the 256x256
    /// default gives a factor of 0.5, so the texture repeats half as often.
    /// </summary>
    public Vector2 baseTextureSize = new Vector2(256, 256);
    public bool copyFloorToRoof = true;

    private Transform LoadIt(string lvl) {
        // Cleared first so only this load's pieces are measured and moved.
        constructedObjects.Clear();
        Load(lvl);

        // The first renderer's bounds seed the box; starting from a default Bounds would always
        // include the origin.
        bool setBounds = true;
        Bounds bounds = new Bounds();
        List<Renderer> rends = new List<Renderer>();
        Transform one = null;
        foreach (KeyValuePair<Transform, ConstructedObject> pair in constructedObjects) {
            rends.AddRange(pair.Key.GetComponentsInChildren<Renderer>());
            one = pair.Key;
        }
        foreach (Renderer r in rends) {
            if (setBounds) {
                bounds = r.bounds;
            }
            else {
                bounds.Encapsulate(r.bounds);
            }
            setBounds = false;
        }
        // Lowers the centre by half the height: a centre of (2,1.2,3) with extents (4,1.2,5) gives
        // (2,0,3).
        Vector3 bottomCenter = bounds.center - Vector3.Scale(Vector3.up, bounds.extents);
        // one is the last key enumerated, and walking up from it finds the top of its hierarchy;
        // this needs at least one loaded piece.
        Transform root = one;
        while(root.parent != null) {
            root = root.parent;
        }
        foreach (KeyValuePair<Transform, ConstructedObject> pair in constructedObjects) {
            // Only pieces without a parent are moved; their children follow through the hierarchy.
            if (pair.Key.parent == null) {
                pair.Key.Translate(-bottomCenter, Space.World);
            }
        }
        return root;
    }

    public void OnDrawGizmosSelected() {
        // Lets a load run from the Inspector: ticking load while the object is selected loads
        // level once and clears the flag.
        if (load) {
            load = false;
            LoadIt(level.text);
        }
    }

    public void Load(string saved) {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(saved);

        // Only the first save element is read. Its co children become root pieces with no parent,
        // and any other child is only logged.
        XmlNodeList main = xmlDoc.GetElementsByTagName("save")[0].ChildNodes;
        for (int i = 0; i < main.Count; i++) {
            XmlNode node = main[i];
            if (node.Name == "co") {
                LoadCo(node, null);
            }
            else {
                Debug.Log(i + ": Found node named [" + node.Name + "]");
            }
        }
    }

    private void LoadCo(XmlNode node, Transform parent) {
        //This node will load a ConstructedObject
        if (node.Name != "co") {
            throw new System.Exception("LoadCo called on [" + node.Name + "] type node");
        }
        int nodeID = int.Parse(node.Attributes["id"].InnerText);
        // A node with id 7 while id is 5 raises id to 8.
        if (id <= nodeID) {
            id = nodeID + 1;
        }
        ConstructionRect rect = ConstructionRect.FromSaveString(node.Attributes["rect"].InnerText);
        string typeName = node.Attributes["type"].InnerText;

        // Only Floor and Wall are accepted and any other type name throws, so this Floor default
        // is always overwritten.
        ConstructionType consType = ConstructionType.Floor;
        switch (typeName) {
            case "Floor":
                consType = ConstructionType.Floor;
                break;
            case "Wall":
                consType = ConstructionType.Wall;
                break;
            default:
                throw new System.Exception("Unsupported type in load: " + typeName);
        }

        ConstructedObject build = null;
        if (consType == ConstructionType.Floor) {
            build = constructor.AddFloor(nodeID, rect.topLeft, rect.topRight, rect.bottomLeft, rect.bottomRight);
            // Each floor gets a ceiling with the same corners raised by wallSettings.height (2.4
            // by default), made a child of the floor so it moves with it.
            ConstructedObject roof = constructor.AddCeiling(nodeID, rect.topLeft + Vector3.up * wallSettings.height, rect.topRight + Vector3.up * wallSettings.height, rect.bottomLeft + Vector3.up * wallSettings.height, rect.bottomRight + Vector3.up * wallSettings.height);
            roof.gameObject.transform.parent = build.gameObject.transform;
        }
        else if (consType == ConstructionType.Wall) {
            build = constructor.AddWall(nodeID, wallSettings.thickness, wallSettings.isInner, rect.topLeft, rect.topRight, rect.bottomLeft, rect.bottomRight);
        }

        //Check if there's material data for this object
        XmlAttribute attr = node.Attributes["material"];
        if (attr != null) {
            var matName = attr.InnerText;
            // Wall materials are searched before floor ones, and the first name match wins;
            // setting i past the end together with break leaves both loops. An unmatched name
            // leaves the material the piece was created with.
            bool found = false;
            Renderer r = build.gameObject.GetComponent<Renderer>();
            for(int i = 0; i < wallSettings.applicableMaterials.Length; i++) {
                for(int j = 0; j < wallSettings.applicableMaterials[i].material.Length; j++) {
                    if(wallSettings.applicableMaterials[i].material[j].name == matName) {
                        r.sharedMaterial = wallSettings.applicableMaterials[i].material[j];
                        found = true;
                        i = wallSettings.applicableMaterials.Length;
                        break;
                    }
                }
            }
            if (!found) {
                for (int i = 0; i < floorSettings.applicableMaterials.Length; i++) {
                    for (int j = 0; j < floorSettings.applicableMaterials[i].material.Length; j++) {
                        if (floorSettings.applicableMaterials[i].material[j].name == matName) {
                            r.sharedMaterial = floorSettings.applicableMaterials[i].material[j];
                            found = true;
                            i = floorSettings.applicableMaterials.Length;
                            break;
                        }
                    }
                }
            }
        }

        //Add ConstructionObject to scene graph
        Transform bTransform = build.gameObject.transform;
        // Top-level pieces get a null parent here, which LoadIt relies on to pick the pieces it
        // moves.
        bTransform.parent = parent;
        // Registered before the children load, because LoadObj looks the parent up in this map to
        // cut door and window holes.
        constructedObjects.Add(bTransform, build);

        //Load children
        XmlNodeList children = node.ChildNodes;
        for (int i = 0; i < children.Count; i++) {
            if (children[i].Name == "co") {
                LoadCo(children[i], bTransform);
            }
            else if (children[i].Name == "obj") {
                LoadObj(children[i], bTransform);
            }
            else {
                // Any child other than co or obj aborts the load.
                throw new System.Exception("Uknown child node [" + children[i].Name + "]");
            }
        }

        // UVs are recomputed only for pieces whose node carried a material attribute, with the
        // scale taken from the renderer's current texture.
        if (attr != null) {
            //update UV, once the children's holes have rebuilt the mesh
            if (build.type == ConstructionType.Floor) {
                SetUVFloor(build);
            }
            else if(build.type == ConstructionType.Wall) {
                SetUVWall(build);
            }
            else {
                Debug.LogError("Unsupported ConstructedObject type found in load: " + build.type);
            }
        }
    }

    private void SetUVFloor(ConstructedObject obj) {
        Texture tex = obj.gameObject.GetComponent<Renderer>().sharedMaterial.mainTexture;
        // Needs the material to have a main texture; the factor is baseTextureSize divided by its
        // pixel size per axis.
        SetUVFloor(obj, new Vector2(baseTextureSize.x / tex.width, baseTextureSize.y / tex.height));
    }

    private void SetUVWall(ConstructedObject obj) {
        Texture tex = obj.gameObject.GetComponent<Renderer>().sharedMaterial.mainTexture;
        SetUVWall(obj, new Vector2(baseTextureSize.x / tex.width, baseTextureSize.y / tex.height));
    }

    /// <summary>
    /// Horizontal UV is the world distance along the wall from the start of its world bounds, and
    /// vertical UV is world height. For example, a vertex 1.5 m along at y 1.2, with the default
    /// 0.5 scale and a factor of 1, gets (0.75, 0.6).
    /// </summary>
    private void SetUVWall(ConstructedObject obj, Vector2 uvScale) {
        MeshFilter mf = obj.gameObject.GetComponent<MeshFilter>();
        // MeshFilter.mesh gives this object its own mesh instance, so UV changes stay off the
        // shared asset.
        Mesh m = mf.mesh;
        Transform trans = obj.gameObject.transform;
        Vector2[] uvs = m.uv;
        Vector3[] vertices = m.vertices;

        Bounds bounds = m.bounds;
        Vector3 min = trans.TransformPoint(bounds.min);
        Vector3 max = trans.TransformPoint(bounds.max);
        // Flattening max to min's height keeps the plane normal horizontal.
        max.y = min.y;
        Plane plane = new Plane((max - min).normalized, min);

        for (int i = 0; i < vertices.Length; i++) {
            // Vertices are turned to world space only to compute UVs; this array is never written
            // back to the mesh.
            vertices[i] = trans.TransformPoint(vertices[i]);
            uvs[i] = new Vector2(plane.GetDistanceToPoint(vertices[i]) * wallSettings.uvScale.x * uvScale.x + wallSettings.uvOffset.x,
                                 vertices[i].y * wallSettings.uvScale.y * uvScale.y + wallSettings.uvOffset.y);
        }
        m.uv = uvs;
    }

    private void SetUVFloor(ConstructedObject obj, Vector2 uvScale) {
        MeshFilter mf = obj.gameObject.GetComponent<MeshFilter>();
        Mesh m = mf.mesh;
        Transform trans = obj.gameObject.transform;
        Vector2[] uvs = m.uv;
        Vector3[] vertices = m.vertices;
        for (int i = 0; i < vertices.Length; i++) {
            vertices[i] = trans.TransformPoint(vertices[i]);
            // Floor UVs are planar world x and z, so adjoining floors continue one pattern; at x
            // 3, z 2 with default settings the UV is (1.5, 1).
            uvs[i] = new Vector2(vertices[i].x * floorSettings.uvScale.x * uvScale.x + floorSettings.uvOffset.x, 
                vertices[i].z * floorSettings.uvScale.y * uvScale.y + floorSettings.uvOffset.y);
        }
        m.uv = uvs;
    }

    private BoxCollider AddBoxCollider(GameObject go) {
        //Add a box collider to the root of the game object that corresponds to the bounds of the entire structure
        BoxCollider bc = go.AddComponent<BoxCollider>();

        Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
        // The first renderer seeds the bounds; with no renderers the collider stays zero-sized.
        Bounds bounds = new Bounds();
        for (int i = 0; i < renderers.Length; i++) {
            if (i == 0) {
                bounds = renderers[i].bounds;
            }
            else {
                bounds.Encapsulate(renderers[i].bounds);
            }
        }
        bc.center = go.transform.InverseTransformPoint(bounds.center);
        bc.extents = bounds.extents;
        return bc;
    }

    private void CreateDoorHole(ConstructedObject origWall, GameObject door) {
        CreateDoorHole(origWall, door, true);
    }

    /// <summary>
    /// Turns the object's position along the wall and its collider size into a hole rectangle in
    /// the wall's 0..1 space.
    /// </summary>
    private void CreateDoorHole(ConstructedObject origWall, GameObject door, bool rebuild, bool window = false) {
        BoxCollider box = door.GetComponent<BoxCollider>();
        ConstructedWall wall = origWall as ConstructedWall;
        ObjectIDHolder idHolder = door.GetComponent<ObjectIDHolder>();

        Vector3 doorCenter = door.transform.position;

        // The wall rect is offset by the wall's world position so it compares with the world-space
        // object position.
        ConstructionRect wallWorldRect = origWall.rect.Offset(origWall.gameObject.transform.position);
        Plane plane = new Plane((wallWorldRect.bottomRight - wallWorldRect.bottomLeft).normalized, wallWorldRect.bottomLeft);
        float width = (wallWorldRect.bottomRight - wallWorldRect.bottomLeft).magnitude;
        float height = (wallWorldRect.topLeft - wallWorldRect.bottomLeft).magnitude;
        // Divides the distance along the wall from its bottom-left corner by the width: a door
        // centred 1.5 m along a 3 m wall gives 0.5.
        float normalized_xPos = plane.GetDistanceToPoint(doorCenter) / width;
        //A window's hole sits around the centre of its box, a door's starts at the floor
        Plane foot = new Plane((wallWorldRect.topLeft - wallWorldRect.bottomLeft).normalized, wallWorldRect.bottomLeft);
        float normalized_yPos = foot.GetDistanceToPoint(door.transform.TransformPoint(box.center)) / height;

        // The larger horizontal side of the box is taken as the width, whichever local axis it
        // runs along; a 0.9 m box on a 3 m wall gives 0.3.
        width = (box.size.x > box.size.z ? box.size.x : box.size.z) / width;
        height = box.size.y / height;
        // Leaves the hole marginally smaller than the object: 0.3 becomes 0.2997.
        width *= 0.999f;
        height *= 0.999f;
        // x is shifted by half the width to centre the hole, so a centre of 0.5 and width of 0.3
        // gives x 0.35. Door holes start at y 0.
        Rect holeRect = new Rect(normalized_xPos - width / 2, window ? normalized_yPos - height / 2 : 0, width, height);
        wall.AddHole(idHolder.id, holeRect, rebuild);
    }

    private void CreateWindowHole(ConstructedObject origWall, GameObject door) {
        CreateDoorHole(origWall, door, true, true);
    }


    private bool FromBString(string s) {
        // Only the exact lowercase string true counts as true.
        return s == "true";
    }
    private Quaternion FromQString(string s) {
        // Parts are split on semicolons and parsed with the invariant culture, so the decimal
        // point does not depend on the machine locale; fewer than four parts throws.
        string[] split = s.Split(';');
        return new Quaternion(float.Parse(split[0], CultureInfo.InvariantCulture), float.Parse(split[1], CultureInfo.InvariantCulture), float.Parse(split[2], CultureInfo.InvariantCulture), float.Parse(split[3], CultureInfo.InvariantCulture));
    }

    private Vector3 FromV3String(string s) {
        string[] split = s.Split(';');
        return new Vector3(float.Parse(split[0], CultureInfo.InvariantCulture), float.Parse(split[1], CultureInfo.InvariantCulture), float.Parse(split[2], CultureInfo.InvariantCulture));
    }

    private void LoadObj(XmlNode node, Transform parent) {
        //This node will load a door or ornament
        bool isDoor = FromBString(node.Attributes["door"].InnerText);
        bool isWindow = FromBString(node.Attributes["window"].InnerText);
        Vector3 position = FromV3String(node.Attributes["position"].InnerText);
        Quaternion rotation = FromQString(node.Attributes["rotation"].InnerText);
        int id = int.Parse(node.Attributes["id"].InnerText);
        if(this.id <= id) {
            this.id = id + 1;
        }
        string name = node.Attributes["name"].InnerText;

        if (isDoor) {
            GameObject newDoor = Instantiate(wallSettings.door, position, Quaternion.identity) as GameObject;
            AddBoxCollider(newDoor);
            // Rotation is applied only after the collider is fitted, so the box is measured in the
            // prefab's unrotated axes.
            newDoor.transform.rotation = rotation;
            newDoor.layer = LayerMask.NameToLayer("Door");
            ObjectIDHolder holder = newDoor.AddComponent<ObjectIDHolder>();
            holder.id = id;
            newDoor.transform.parent = parent;
            ConstructedObject parentObj;
            // obj nodes are read only under a co node, so parent is a loaded piece's transform and
            // the hole goes into that piece.
            if (constructedObjects.TryGetValue(parent, out parentObj)) {
                CreateDoorHole(parentObj, newDoor);
            }
            XmlAttribute doorAttr = node.Attributes["doorOpen"];
            if (doorAttr != null && doorAttr.InnerText == "true") {
                // An open door is shown by hiding the renderer on the prefab's first grandchild.
                newDoor.transform.GetChild(0).GetChild(0).GetComponent<Renderer>().enabled = false;
            }
        }
        else if (isWindow) {
            GameObject newWindow = Instantiate(wallSettings.window, position, Quaternion.identity) as GameObject;
            AddBoxCollider(newWindow);
            newWindow.transform.rotation = rotation;
            newWindow.layer = LayerMask.NameToLayer("Window");
            ObjectIDHolder holder = newWindow.AddComponent<ObjectIDHolder>();
            holder.id = id;
            newWindow.transform.parent = parent;
            ConstructedObject parentObj;
            if (constructedObjects.TryGetValue(parent, out parentObj)) {
                CreateWindowHole(parentObj, newWindow);
            }
        }
        else {
            //Find out where we should stick it
            for (int i = 0; i < wallSettings.furniture.Length; i++) {
                for (int j = 0; j < wallSettings.furniture[i].prefab.Length; j++) {
                    if (wallSettings.furniture[i].prefab[j].name == name) {
                        GameObject furni = Instantiate(wallSettings.furniture[i].prefab[j], position, Quaternion.identity) as GameObject;
                        AddBoxCollider(furni);
                        furni.transform.rotation = rotation;
                        furni.layer = LayerMask.NameToLayer("Inventory");
                        ObjectIDHolder holder = furni.AddComponent<ObjectIDHolder>();
                        holder.id = id;
                        furni.transform.parent = parent;
                        wallSettings.created.Add(furni.transform);
                        return;
                    }
                }
            }
            for (int i = 0; i < floorSettings.furniture.Length; i++) {
                for (int j = 0; j < floorSettings.furniture[i].prefab.Length; j++) {
                    if (floorSettings.furniture[i].prefab[j].name == name) {
                        GameObject furni = Instantiate(floorSettings.furniture[i].prefab[j], position, Quaternion.identity) as GameObject;
                        AddBoxCollider(furni);
                        furni.transform.rotation = rotation;
                        furni.layer = LayerMask.NameToLayer("Inventory");
                        ObjectIDHolder holder = furni.AddComponent<ObjectIDHolder>();
                        holder.id = id;
                        furni.transform.parent = parent;
                        floorSettings.created.Add(furni.transform);
                        return;
                    }
                }
            }
        }
    }
}
