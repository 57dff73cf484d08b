/*
 * Builds a wall mesh with rectangular openings cut into it. Holes are kept as rectangles in the
 * wall's 0..1 space, and adding or removing one normally triggers BuildMesh. BuildMesh first
 * builds a collider mesh through the base class, then carves the unit square into fillings that
 * lie outside every hole, and turns each filling into a front and a back quad. It then closes the
 * outer edges, maps everything onto the wall's four corners and pushes the two sides apart by the
 * thickness. AddWindowObject places a window's placeholder at the centre of its hole, facing along
 * the wall's normal.
 */
using UnityEngine;

public class ConstructedWall : ConstructedObject {

    /// <summary>
    /// One entry per hole, in insertion order; hole is a rect in the wall's 0..1 space that rect
    /// maps onto the real corners, and id may repeat, which Remove handles by dropping every match.
    /// </summary>
    public sWallHole[] holes;
    /// <summary>
    /// Pieces of the unit square left solid by the last completed BuildMesh with holes; the zeroed
    /// entries left by splitting are dropped by CleanFillings before meshing, so readers afterwards
    /// see only pieces of positive size.
    /// </summary>
    public Rect[] fillings;

    /// <summary>
    /// Kept between rebuilds and handed to the BuildMesh(false) overload for reuse; BuildMesh
    /// assigns it to the MeshCollider instead of the visible mesh built from fillings.
    /// </summary>
    private Mesh colliderMesh;

    public Vector3 AddHole(int id, Rect hole)
    {
        return AddHole(id, hole, true);
    }
    /// <summary>
    /// Grows holes by one, copying the old entries, and stores the new hole last. The returned
    /// centre is the hole's midpoint mapped through rect, e.g. Rect(0.2,0.1,0.4,0.6) spans x
    /// 0.2..0.6 and y 0.1..0.7, giving the wall point (0.4,0.4). Pass rebuildMesh false to add
    /// several holes and rebuild once.
    /// </summary>
    public Vector3 AddHole(int id, Rect hole, bool rebuildMesh) {
        if (holes == null || holes.Length == 0) {
            holes = new sWallHole[1];
        } else {
            sWallHole[] newHoles = new sWallHole[holes.Length+1];
            for ( int i = 0; i < holes.Length; i ++ ) {
                newHoles[i] = holes[i];
            }
            holes = newHoles;
        }
        holes[holes.Length-1].hole = hole;
        holes[holes.Length-1].id = id;
        holes[holes.Length-1].center = rect.UVToPoint(new Vector2((hole.xMin+hole.xMax)/2.0f,(hole.yMin+hole.yMax)/2.0f));
        if (rebuildMesh)
        {
            BuildMesh();
        }

        return holes[holes.Length-1].center;
    }

    public override bool Remove (int id)
    {
        return Remove(id, true);
    }
    /// <summary>
    /// Anything the base class removes by this id returns true at once, without touching holes or
    /// rebuilding. Otherwise every hole with the id is removed, and the mesh is rebuilt once if any
    /// was found.
    /// </summary>
    public bool Remove(int id, bool rebuildOnChange) {
        if (base.Remove(id)) {
            return true;
        }
        if ( holes == null ) {
            return false;
        }

        bool found = false;
        for ( int i = 0; i < holes.Length; i ++ ) {
            if ( holes[i].id == id ) {
                found = true;
                sWallHole[] newHoles = new sWallHole[holes.Length-1];
                int pos = 0;
                for ( int j = 0; j < i; j ++ ) {
                    newHoles[pos++] = holes[j];
                }
                for ( int j = i+1; j < holes.Length; j ++ ) {
                    newHoles[pos++] = holes[j];
                }
                holes = newHoles;
                // The next hole has shifted into slot i, so step back to test it too; this is what
                // lets duplicate ids all go.
                i--;
            }
        }
        if ( found && rebuildOnChange )
        {
            BuildMesh();
        }
        return found;
    }

    /// <summary>
    /// Appends one rect by copying into an array one longer; a null array starts at length one.
    /// </summary>
    private void AddFilling( Rect rect) {
        if ( fillings == null ) {
            fillings = new Rect[1];
        } else {
            Rect[] newFill = new Rect[fillings.Length+1];
            for ( int i = 0; i < fillings.Length; i ++ ) {
                newFill[i] = fillings[i];
            }
            fillings = newFill;
        }

        fillings[fillings.Length-1] = rect;
    }

    private void ClearFillings() {
        fillings = null;
    }

    /// <summary>
    /// Keeps only fillings with positive width and height, in order, counting first so the new
    /// array has exactly that size. This drops the Rect(0,0,0,0) entries left by covering and
    /// splitting.
    /// </summary>
    private void CleanFillings() {
        if ( fillings == null ) {
            return;
        }
        int remainingFillings = 0;
        for ( int i = 0; i < fillings.Length; i ++ ) {
            if ( fillings[i].width > 0 && fillings[i].height > 0 ) {
                remainingFillings++;
            }
        }

        Rect[] newFillings = new Rect[remainingFillings];
        remainingFillings = 0;
        for ( int i = 0; i < fillings.Length; i ++ ) {
            if ( fillings[i].width > 0 && fillings[i].height > 0 ) {
                newFillings[remainingFillings++] = fillings[i];
            }
        }
        fillings = newFillings;
    }

    /// <summary>
    /// Strict overlap of interiors: rects that only share an edge do not count, e.g. x ranges
    /// 0..0.5 and 0.5..1 give one.xMax &lt;= two.xMin and so false.
    /// </summary>
    private bool Overlaps( Rect one, Rect two ) {
        bool overlap = !(one.xMin >= two.xMax || one.xMax <= two.xMin || one.yMin >= two.yMax || one.yMax <= two.yMin);
        return overlap;
    }


    /// <summary>
    /// True when hole encloses fill on all four edges, with Mathf.Approximately letting edges that
    /// differ only by float rounding count as equal, so pieces cut exactly at a hole's edge are
    /// recognised as inside it.
    /// </summary>
    private bool Covers ( Rect fill, Rect hole ) {
        return (hole.xMin <= fill.xMin || Mathf.Approximately(hole.xMin, fill.xMin)) && (hole.xMax >= fill.xMax || Mathf.Approximately(hole.xMax, fill.xMax)) &&
                (hole.yMin <= fill.yMin || Mathf.Approximately(hole.yMin, fill.yMin)) && (hole.yMax >= fill.yMax || Mathf.Approximately(hole.yMax, fill.yMax));
    }

    /// <summary>
    /// Cuts every filling that straddles one line into two; vertically true cuts along y = coord,
    /// false along x = coord. The straddling slot is zeroed and both pieces are appended, and
    /// because the loop rereads fillings.Length they are visited too but no longer straddle the
    /// line.
    /// </summary>
    private void SplitFillings ( bool vertically, float coord ) {
        if ( vertically ) {
            for ( int i = 0; i < fillings.Length; i ++ ) {
                if ( fillings[i].yMin < coord && fillings[i].yMax > coord ) {
                    // A filling whose edge equals coord only up to rounding is not cut again;
                    // without this, the float error in yMin plus height could keep producing
                    // slivers.
                    if ( Mathf.Approximately(fillings[i].yMin, coord) || Mathf.Approximately(fillings[i].yMax, coord) ) {
                        continue;
                    }
                    Rect original = fillings[i];
                    Rect newRect = fillings[i];
                    // Example: yMin 0.2, height 0.6, coord 0.5 gives a first piece 0.2..0.5
                    // (height 0.3) and a second 0.5..0.8 (height 0.6 - 0.3 = 0.3).
                    original.height = coord - fillings[i].yMin;
                    newRect.yMin = coord;
                    newRect.height = fillings[i].height - original.height;
                    fillings[i] = new Rect(0,0,0,0);
                    AddFilling(original);
                    AddFilling(newRect);
                }
            }
        } else {
            for ( int i = 0; i < fillings.Length; i ++ ) {
                if ( fillings[i].xMin < coord && fillings[i].xMax > coord ) {
                    if ( Mathf.Approximately(fillings[i].xMin, coord) || Mathf.Approximately(fillings[i].xMax, coord) ) {
                        continue;
                    }
                    Rect original = fillings[i];
                    Rect newRect = fillings[i];
                    original.width = coord - fillings[i].xMin;
                    newRect.xMin = coord;
                    newRect.width = fillings[i].width - original.width;
                    fillings[i] = new Rect(0,0,0,0);
                    AddFilling(original);
                    AddFilling(newRect);
                }
            }
        }
    }

    /// <summary>
    /// Only a null holes array takes the base path; an empty array still goes through the filling
    /// path and yields one full quad per side.
    /// </summary>
    public override void BuildMesh() {
        string debug = string.Empty;
        /** First build a base mesh **/
        if ( holes == null ) {
            base.BuildMesh();
            return;
        }
        // The swap builds the collider mesh through the base overload into colliderMesh, reusing
        // it when present, then restores p_mesh so the visible mesh below is written into the mesh
        // already in use.
        Mesh old = p_mesh;
        if ( colliderMesh != null ) {
            p_mesh = colliderMesh;
        } else {
            p_mesh = null;
        }
        BuildMesh(false);
        colliderMesh = p_mesh;
        p_mesh = old;


        /** Now, split up this wall in different parts **/
        ClearFillings();
        // Start from the whole wall as a single filling; each hole then carves it down.
        AddFilling( new Rect(0,0,1,1));

        // counter counts inner iterations across all holes; past 500 the build logs the
        // accumulated debug text and returns before touching the visible mesh, leaving only the
        // collider mesh updated.
        int counter = 0;
        foreach ( sWallHole hole in holes ) {
            debug += "Hole: "+hole.hole+"\n";
        }
        debug += "\n";
        foreach ( sWallHole hole in holes ) {
            // fillings.Length is reread each pass, so pieces appended by SplitFillings are tested
            // against the same hole until each is either covered or clear of it.
            for ( int i = 0; i < fillings.Length; i ++ ) {
                if (counter++ > 500) {
                    Debug.LogError("Counter exceeded 500 ("+fillings.Length+" fillings, "+holes.Length+" holes)\n"+debug);
                    return;
                }
                if ( Covers(fillings[i], hole.hole) ) {
                    debug += i+": "+hole.hole+" covers "+fillings[i]+"\n";
                    fillings[i] = new Rect(0, 0, 0, 0);
                    continue;
                }
                // An overlapping piece is cut along the first hole edge lying strictly inside it,
                // in the order xMin, yMin, xMax, yMax. Example: hole Rect(0.25,0.25,0.5,0.5) on
                // the full square cuts at x = 0.25 first, giving x pieces 0..0.25 and 0.25..1; the
                // left one only touches the hole, the right one is next cut at y = 0.25, and so on
                // until the piece matching the hole is covered and zeroed.
                if ( Overlaps(hole.hole, fillings[i]) ) {
                    debug += i+": "+hole.hole+" overlaps "+fillings[i]+" "+fillings.Length+"\n";
                    bool vertical = true;
                    float split = 0;
                    if ( hole.hole.xMin > fillings[i].xMin && !Mathf.Approximately(hole.hole.xMin, fillings[i].xMin) ) {
                        vertical = true;
                        split = hole.hole.xMin;
                        debug += "Split xMin: "+fillings.Length+" "+(vertical?"vertical ":"horizontal ")+split+"\n";
                    } else if ( hole.hole.yMin > fillings[i].yMin && !Mathf.Approximately(hole.hole.yMin, fillings[i].yMin) ) {
                        vertical = false;
                        split = hole.hole.yMin;
                        debug += "Split yMin: "+fillings.Length+" "+(vertical?"vertical ":"horizontal ")+split+"\n";
                    } else if ( hole.hole.xMax < fillings[i].xMax && !Mathf.Approximately(hole.hole.xMax, fillings[i].xMax) ) {
                        vertical = true;
                        split = hole.hole.xMax;
                        debug += "Split xMax: "+fillings.Length+" "+(vertical?"vertical ":"horizontal ")+split+" "+hole.hole.xMax +" vs "+fillings[i].xMax+"\n";
                    } else if ( hole.hole.yMax < fillings[i].yMax && !Mathf.Approximately(hole.hole.yMax, fillings[i].yMax) ) {
                        vertical = false;
                        split = hole.hole.yMax;
                        debug += "Split yMax: "+fillings.Length+" "+(vertical?"vertical ":"horizontal ")+split+"\n";
                    } else {
                        Debug.LogError("Overlap, but not in any direction! "+hole.hole+" vs "+fillings[i]);
                    }
                    // vertical names the direction of the cut line, so it is inverted for
                    // SplitFillings, whose true means a cut along y. The cut applies to every
                    // straddling filling, not only this one.
                    SplitFillings(!vertical, split);
                    continue;
                }
            }
        }
        CleanFillings();
        // Four vertices and six triangle indices per filling; every array is doubled so the first
        // half holds the front copy and the second half, offset by vertexCount, the back copy.
        int vertexCount = fillings.Length * 4;
        int triangleCount = (fillings.Length*2 * 3);
        Vector3[] newVertices = new Vector3[vertexCount*2];
        Vector3[] newNormals = new Vector3[vertexCount*2];
        Vector2[] newUVs = new Vector2[vertexCount*2];
        Vector2[] newUV2s = new Vector2[vertexCount*2];
        int[] newFaces = new int[triangleCount*2];

        if ( p_mesh == null ) {
            p_mesh = new Mesh();
        }

        for ( int i = 0; i < fillings.Length; i ++ ) {
            int v0 = i * 4;
            // Positions stay in 0..1 wall space here; the side pass below tests them against 0 and
            // 1, so it must run before the corner mapping.
            newVertices[vertexCount + v0] = newVertices[v0] = new Vector3(fillings[i].xMin, fillings[i].yMin, 0); //tl
            newVertices[vertexCount + v0 + 1] = newVertices[v0 + 1] = new Vector3(fillings[i].xMax, fillings[i].yMin, 0); //tr
            newVertices[vertexCount + v0 + 2] = newVertices[v0 + 2] = new Vector3(fillings[i].xMin, fillings[i].yMax, 0); //bl
            newVertices[vertexCount + v0 + 3] = newVertices[v0 + 3] = new Vector3(fillings[i].xMax, fillings[i].yMax, 0); //br

            // The back copy swaps u between each quad's left and right corners, while uv2 below is
            // identical on both sides.
            newUVs[vertexCount + v0 + 1] = newUVs[v0] = new Vector2(fillings[i].xMin, fillings[i].yMin);  //0 0
            newUVs[vertexCount + v0] = newUVs[v0 + 1] = new Vector2(fillings[i].xMax, fillings[i].yMin);  //1 0
            newUVs[vertexCount + v0 + 3] = newUVs[v0 + 2] = new Vector2(fillings[i].xMin, fillings[i].yMax);  //0 1
            newUVs[vertexCount + v0 + 2] = newUVs[v0 + 3] = new Vector2(fillings[i].xMax, fillings[i].yMax);  //1 1

            newUV2s[vertexCount + v0] = newUV2s[v0] = new Vector2(fillings[i].xMin, fillings[i].yMin);  //0 0
            newUV2s[vertexCount + v0 + 1] = newUV2s[v0 + 1] = new Vector2(fillings[i].xMax, fillings[i].yMin);  //1 0
            newUV2s[vertexCount + v0 + 2] = newUV2s[v0 + 2] = new Vector2(fillings[i].xMin, fillings[i].yMax);  //0 1
            newUV2s[vertexCount + v0 + 3] = newUV2s[v0 + 3] = new Vector2(fillings[i].xMax, fillings[i].yMax);  //1 1

            // The front triangles and the back triangles use opposite winding over the same
            // corners, so each side faces away from the other.
            int v1 = i * 6;
            //front side
            newFaces[v1++] = v0 + 2; //bl
            newFaces[v1++] = v0 + 1; //tr
            newFaces[v1++] = v0; //tl
            newFaces[v1++] = v0 + 3; //br
            newFaces[v1++] = v0 + 1; //tr
            newFaces[v1++] = v0 + 2; //bl
            v1 = i * 6;

            //back side
            newFaces[(triangleCount)+v1] = vertexCount+v0; //tl
            newFaces[(triangleCount)+v1 + 1] = vertexCount + v0 + 1; //tr
            newFaces[(triangleCount)+v1 + 2] = vertexCount + v0 + 2; //bl

            newFaces[(triangleCount)+v1 + 3] = vertexCount + v0 + 2; //bl
            newFaces[(triangleCount)+v1 + 4] = vertexCount + v0 + 1; //tr
            newFaces[(triangleCount)+v1 + 5] = vertexCount + v0 + 3; //br
        }

        /** add the sides to close of the top and bottom **/
        for ( int i = 0; i < vertexCount; i += 4 ) {
            // A quad whose edge lies within 0.005 of the wall boundary gets a face joining its
            // front and back edge vertices; only edges on the outer boundary are closed this way.
            if ( newVertices[i].x < 0.005) { // left side
                newFaces = AddFace(newFaces, i + vertexCount, i, i + vertexCount + 2, i + 2);
            }
            if ( newVertices[i].y < 0.005) { // top side
                newFaces = AddFace(newFaces, i + vertexCount, i + vertexCount + 1, i, i+1);
            }
            if ( newVertices[i+1].x > 0.995) { // right side
                newFaces = AddFace(newFaces, i + 1, i + vertexCount + 1, i+3, i + vertexCount + 3);
            }
            if ( newVertices[i+2].y > 0.995) { // bottom side
                newFaces = AddFace(newFaces, i+2, i+3, i + vertexCount + 2, i + vertexCount + 3);
            }
        }

        /** Correct the rectangle-based points to the correct position **/
        for ( int i = 0; i < newVertices.Length; i ++ ) {
            // Bilinear map from wall space onto the four corners: y blends the bottom edge (0) to
            // the top edge (1) and x blends left to right, e.g. (0,0) becomes bottomLeft, (1,1)
            // topRight and (0.5,0.5) the average of all four.
            newVertices[i] = ((newVertices[i].y * rect.topLeft + (1-newVertices[i].y) * rect.bottomLeft)) * (1-newVertices[i].x) +
                            ((newVertices[i].y * rect.topRight + (1-newVertices[i].y) * rect.bottomRight)) * (newVertices[i].x);
        }

        /** Add the thickness and normal fixes **/
        float half = thickness * 0.5f;
        // Front and back copies share positions, so each quad's plane through its first three
        // corners gives the same normal for both; the front moves half the thickness against it
        // and the back half along it, e.g. thickness 0.2 puts the sides 0.1 either side of the
        // surface. Side faces stretch between them because they reuse these vertices.
        for ( int i = 0; i < vertexCount; i+=4 ) {
            Plane plane = new Plane(newVertices[i], newVertices[i+1], newVertices[i+2]);
            newVertices[i] = newVertices[i] - plane.normal * half;
            newVertices[i+1] = newVertices[i+1] - plane.normal * half;
            newVertices[i+2] = newVertices[i+2] - plane.normal * half;
            newVertices[i+3] = newVertices[i+3] - plane.normal * half;

            newNormals[i] = -plane.normal;
            newNormals[i+1] = -plane.normal;
            newNormals[i+2] = -plane.normal;
            newNormals[i+3] = -plane.normal;
        }

        for ( int i = vertexCount; i < newVertices.Length; i += 4 ) {
            Plane plane = new Plane(newVertices[i], newVertices[i+1], newVertices[i+2]);
            newVertices[i] = newVertices[i] + plane.normal * half;
            newVertices[i+1] = newVertices[i+1] + plane.normal * half;
            newVertices[i+2] = newVertices[i+2] + plane.normal * half;
            newVertices[i+3] = newVertices[i+3] + plane.normal * half;

            newNormals[i] = plane.normal;
            newNormals[i+1] = plane.normal;
            newNormals[i+2] = plane.normal;
            newNormals[i+3] = plane.normal;
        }

        /** add everything together **/
        p_mesh.Clear();
        p_mesh.vertices = newVertices;
        p_mesh.uv = newUVs;
        p_mesh.uv2 = newUV2s;
        p_mesh.triangles = newFaces;
        p_mesh.normals = newNormals;
        AddMeshToGameObject(false, false);

        // The collider gets colliderMesh from the base build, not the mesh assembled from
        // fillings.
        MeshCollider mc = gameObject.GetComponent<MeshCollider>();
        mc.sharedMesh = colliderMesh;
        mc.convex = false;
        mc.convex = true;
    }

    /// <summary>
    /// Returns a copy six indices longer and gives FillFaces the old length as the offset for the
    /// new quad; each call reallocates, so closing n edges copies the array n times.
    /// </summary>
    private int[] AddFace ( int[] faces, int tl, int tr, int bl, int br ) {
        int[] newFaces = new int[faces.Length + 6];
        for ( int i = 0; i < faces.Length; i++ ) {
            newFaces[i] = faces[i];
        }

        return FillFaces (newFaces, faces.Length, tl, tr, bl, br);
    }

    /** Wall specific settins **/
    public void AddWindowObject ( int holeid, InventoryItem window ) {
        // holes must already exist, so AddHole comes first. For every hole with this id, the
        // corners are mapped through rect, the placeholder goes to their average and turns to look
        // along the normal of the plane through three of them, and the window is recorded on the
        // array entry itself.
        for ( int k = 0; k < holes.Length; k ++ ) {
		    sWallHole hole = holes[k];
            if ( hole.id == holeid ) {
                Vector3 topLeft = rect.UVToPoint (new Vector2 (hole.hole.xMin, hole.hole.yMin));
                Vector3 topRight = rect.UVToPoint(new Vector2(hole.hole.xMax, hole.hole.yMin));
                Vector3 bottomLeft = rect.UVToPoint(new Vector2(hole.hole.xMin, hole.hole.yMax));
                Vector3 bottomRight = rect.UVToPoint(new Vector2(hole.hole.xMax, hole.hole.yMax));

                Plane plane = new Plane( topLeft, topRight, bottomLeft );
                Vector3 center = (topLeft + topRight + bottomLeft + bottomRight) / 4.0f;

                window.placeholder.transform.position = center;
                window.placeholder.transform.LookAt(center + plane.normal);

                holes[k].window = window;
            }
        }
	}
}
