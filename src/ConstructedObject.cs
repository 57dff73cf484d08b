/*
 * Holds one constructed piece, with an id, a GameObject, a type and a four-corner rect, and builds
 * a box mesh for it. BuildMesh turns the rect into a slab of the given thickness with two UV sets.
 * AddMeshToGameObject then recalculates bounds, normals and tangents and hands the mesh to the
 * object's MeshFilter, MeshCollider and ObjectIDHolder. The mesh is created only in BuildMesh, so
 * position, mesh and SetUVScale need BuildMesh to have run first.
 */
using UnityEngine;
using System;

[Serializable]
public class ConstructedObject
{
    public int id;
	public GameObject gameObject;
    public ConstructionType type;
    public ConstructionRect rect;
    public Vector2 uvScale;

	/// <summary>
	/// Created by the first BuildMesh call, then cleared and refilled on each rebuild rather than
	/// replaced.
	/// </summary>
	protected Mesh p_mesh;
	/// <summary>
	/// Appended to the mesh name on each assignment, so every rebuild gives the mesh a distinct
	/// name.
	/// </summary>
	private int meshChangeCounter = 0;

	/// <summary>
	/// Full slab depth. BuildMesh moves each face half of it along the rect plane's normal,
	/// centering the slab on the rect.
	/// </summary>
	public float thickness = 0.15f;

    public bool isInnerWall = true;

	public virtual Vector3 centerOffset
	{
		get
		{
			// Example: corners at x 0, 2, 0, 2 average to 1, so with the object at x 1 the x
			// offset is 0.
			return (rect.topLeft + rect.topRight + rect.bottomLeft + rect.bottomRight) / 4 - gameObject.transform.position;
		}
	}

    public Vector3 position
    {
        get
        {
            // Mesh bounds are in the mesh's local coordinates, so this value does not include the
            // GameObject's transform.
            return p_mesh.bounds.center;
        }
    }

	public Mesh mesh
	{
		get
		{
			return p_mesh;
		}
	}

    /// <summary>
    /// Returns true only on an id match. A match with no GameObject still returns true without
    /// destroying anything.
    /// </summary>
    public virtual bool Remove(int id)
    {
        if (this.id == id)
        {
			if( gameObject != null )
			{
				GameObject.Destroy( gameObject );
			}
            return true;
        }
        return false;
    }

	
	public void ShadowMap(Texture2D shadowmap)
	{
		if( gameObject == null )
		{
			VMBaseType.DoErrorStatic (type + " object missing gameObject on shadowmap change");
			return;
		}
		// Reading renderer.material gives this renderer its own material instance, so the lightmap
		// change does not reach other objects sharing the material.
		Material mat = gameObject.renderer.material;
		mat.SetTexture("_LightMap", shadowmap);
	}
	
	public virtual void BuildMesh ()
	{
		BuildMesh (true);
	}

    /// <summary>
    /// Builds eight vertices, two per rect corner, and 36 indices: six faces of two triangles each.
    /// Passing false leaves the mesh unattached, with no recalculated bounds, normals or tangents.
    /// </summary>
    public virtual void BuildMesh(bool addToGameObject)
    {
        Vector3[] vertices = new Vector3[8];
        Vector2[] uvVertical = new Vector2[8];
        Vector2[] uvHorizontal = new Vector2[8];
        int[] faces = new int[36];

		if( p_mesh == null)
		{
			p_mesh = new Mesh();
		}

        //vertex array
        //top face
        vertices[0] = rect.topLeft;
        vertices[1] = rect.topRight;
        vertices[2] = rect.bottomLeft;
        vertices[3] = rect.bottomRight;

        //bottomface
        vertices[4] = vertices[0];
        vertices[5] = vertices[1];
        vertices[6] = vertices[2];
        vertices[7] = vertices[3];

        // The plane through topLeft, topRight and bottomLeft supplies the normal. Vertices 0-3
        // move against it and 4-7 along it, so a thickness of 0.15 puts the two faces 0.15 apart.
        Plane p = new Plane(vertices[0], vertices[1], vertices[2]);
		float halfThickness = thickness / 2f;
		vertices[0] -= p.normal * halfThickness;
		vertices[1] -= p.normal * halfThickness;
		vertices[2] -= p.normal * halfThickness;
		vertices[3] -= p.normal * halfThickness;

		vertices[4] += p.normal * halfThickness;
		vertices[5] += p.normal * halfThickness;
		vertices[6] += p.normal * halfThickness;
		vertices[7] += p.normal * halfThickness;

        //vertical: vertical
        uvVertical[0] = new Vector2(0, 0);
        // The vertical UVs span 1/uvScale on each axis. For example, uvScale (2, 4) puts the far
        // corner at (0.5, 0.25).
        uvVertical[1] = new Vector2(1 / uvScale.x, 0);
        uvVertical[2] = new Vector2(0, 1 / uvScale.y);
        uvVertical[3] = new Vector2(1 / uvScale.x, 1 / uvScale.y);

        uvVertical[4] = uvVertical[0];
        uvVertical[5] = uvVertical[1];
        uvVertical[6] = uvVertical[2];
        uvVertical[7] = uvVertical[3];

        //horizontal: full UV
        uvHorizontal[0] = new Vector2(0, 0);
        // The second UV set always spans 0 to 1 across each face, independent of uvScale.
        uvHorizontal[1] = new Vector2(1, 0);
        uvHorizontal[2] = new Vector2(0, 1);
        uvHorizontal[3] = new Vector2(1, 1);

        uvHorizontal[4] = uvHorizontal[0];
        uvHorizontal[5] = uvHorizontal[1];
        uvHorizontal[6] = uvHorizontal[2];
        uvHorizontal[7] = uvHorizontal[3];

        //top face
        faces = FillFaces(faces, 0, 0, 1, 2, 3);

        //bottom face
        faces = FillFaces(faces, 6, 5, 4, 7, 6);

        //right
        faces = FillFaces(faces, 12, 1, 5, 3, 7);

        //left
        faces = FillFaces(faces, 18, 4, 0, 6, 2);

        //front
        faces = FillFaces(faces, 24, 4, 5, 0, 1);

        //back
        faces = FillFaces(faces, 30, 2, 3, 6, 7);
        

        // The old data is cleared before reassignment. The vertical set goes into uv, which
        // calculateMeshTangents reads, and the full set into uv2.
        p_mesh.Clear();
        p_mesh.vertices = vertices;
		p_mesh.uv = uvVertical;
		p_mesh.uv2 = uvHorizontal;
        p_mesh.triangles = faces;

		if( addToGameObject )
		{
        	AddMeshToGameObject();
		}
    }

    /// <summary>
    /// Writes six indices starting at index as triangles (bl, tr, tl) and (br, tr, bl), splitting
    /// the quad along its bl-tr diagonal. For example, index 0 with corners 0, 1, 2, 3 writes 2, 1,
    /// 0, 3, 1, 2. The array is changed in place and also returned.
    /// </summary>
    protected int[] FillFaces(int[] faces, int index, int tl, int tr, int bl, int br)
    {
    	faces[index	   ] = bl;
    	faces[index + 1] = tr;
    	faces[index + 2] = tl;
        faces[index + 3] = br;
        faces[index + 4] = tr;
        faces[index + 5] = bl;

        return faces;
    }

    protected void AddMeshToGameObject()
    {
		AddMeshToGameObject (true, true);
    }

	/// <summary>
	/// When recalcNormals is false, the normals are kept; the copy taken before RecalculateBounds
	/// is only compared entry by entry with the mesh's normals afterwards, and any difference is
	/// logged.
	/// </summary>
	protected void AddMeshToGameObject( bool recalcNormals, bool editMeshCollider )
	{
		Vector3[] normals = null;
		if( !recalcNormals )
		{
			normals = p_mesh.normals;
		}
        p_mesh.RecalculateBounds();
		if( recalcNormals )
		{
        	p_mesh.RecalculateNormals();
		}
		else
		{
			Vector3[] newNormals = p_mesh.normals;
			for( int i = 0 ; i < normals.Length ; i++ )
			{
				if( normals[i] != newNormals[i])
				{
					Debug.Log( "Normal " + i + " changed from " + normals[i] + " to " + newNormals[i] );
				}
			}
		}
        // Tangents come after the normals because calculateMeshTangents orthonormalizes against
        // mesh.normals.
        calculateMeshTangents(p_mesh);

        if (gameObject != null)
        {
			MeshFilter meshFilter = gameObject.GetComponent( typeof(MeshFilter) ) as MeshFilter;
			
			p_mesh.name = "Mesh " + gameObject.name + " " + (meshChangeCounter++);
	        if (meshFilter != null)
	        {
                meshFilter.mesh = p_mesh;
	        }
	        else
			{
				VMBaseType.DoErrorStatic(id + ": Constructed surface has no mesh filter");
	        }

			if( editMeshCollider )
			{
				MeshCollider collider = gameObject.GetComponent( typeof(MeshCollider) ) as MeshCollider;
				if( collider != null )
				{
					collider.sharedMesh = p_mesh;
					try
					{
						collider.convex = false; //Need to tweak mesh, otherwise this change won't be recognized and it'll remain a convex set, often concave 
						collider.convex = true;
					}
					catch( Exception ex )
					{
						Debug.Log( "Failure: " + ex );
						throw ex;
					}
				}
				else
				{
					VMBaseType.DoErrorStatic(id + ": Constructed surface has no collider");
				}
			}

            // Adds an ObjectIDHolder if none exists, so the GameObject carries this id after every
            // attach.
            ObjectIDHolder idHolder = gameObject.GetComponent<ObjectIDHolder>();
            if (idHolder == null)
            {
                idHolder = gameObject.AddComponent(typeof(ObjectIDHolder)) as ObjectIDHolder;
            }
            idHolder.id = id;
        }
        else
        {
            Debug.LogWarning("Constructed Object id=" + id + " has no game object");
        }
	}
	
	/// <summary>
	/// Computes per-vertex tangents from positions and the first UV set. Each triangle's UV-space
	/// gradient is summed into all three of its corners. Each sum is then orthonormalized against
	/// the vertex normal, and w records handedness.
	/// </summary>
	public void calculateMeshTangents(Mesh mesh)
	{
		//speed up math by copying the mesh arrays
		int[] triangles = mesh.triangles;
		Vector3[] vertices = mesh.vertices;
		Vector2[] uv = mesh.uv;
		Vector3[] normals = mesh.normals;
		
		//variable definitions
		int triangleCount = triangles.Length;
		int vertexCount = vertices.Length;
		
		Vector3[] tan1 = new Vector3[vertexCount];
		Vector3[] tan2 = new Vector3[vertexCount];
		
		Vector4[] tangents = new Vector4[vertexCount];
		
		for (long a = 0; a < triangleCount; a += 3)
		   {
		       long i1 = triangles[a + 0];
		       long i2 = triangles[a + 1];
		       long i3 = triangles[a + 2];
		       
		       Vector3 v1 = vertices[i1];
		       Vector3 v2 = vertices[i2];
		       Vector3 v3 = vertices[i3];
		       
		       Vector2 w1 = uv[i1];
		       Vector2 w2 = uv[i2];
		       Vector2 w3 = uv[i3];
		       
		       float x1 = v2.x - v1.x;
		       float x2 = v3.x - v1.x;
		       float y1 = v2.y - v1.y;
		       float y2 = v3.y - v1.y;
		       float z1 = v2.z - v1.z;
		       float z2 = v3.z - v1.z;
		       
		       float s1 = w2.x - w1.x;
		       float s2 = w3.x - w1.x;
		       float t1 = w2.y - w1.y;
		       float t2 = w3.y - w1.y;
		       
		       float bottom = (s1 * t2 - s2 * t1);
		        // A zero UV determinant makes r zero, so degenerate triangles add nothing instead
		        // of dividing by zero. For example, s1 = 1, t1 = 0, s2 = 0, t2 = 1 gives bottom =
		        // 1 and r = 1.
		        float r = bottom == 0.0f? 0 : 1.0f / bottom;
		       
		       Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
		       Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);
		       
		       tan1[i1] += sdir;
		       tan1[i2] += sdir;
		       tan1[i3] += sdir;
		       
		       tan2[i1] += tdir;
		       tan2[i2] += tdir;
		       tan2[i3] += tdir;
		   }
		
		
		for (long a = 0; a < vertexCount; ++a)
		   {
		       Vector3 n = normals[a];
		       Vector3 t = tan1[a];
		       
		       Vector3.OrthoNormalize(ref n, ref t);
		       tangents[a].x = t.x;
		       tangents[a].y = t.y;
		       tangents[a].z = t.z;
		       
		       // w is -1 when the cross product of normal and tangent points against the
		       // accumulated bitangent direction, and 1 otherwise.
		       tangents[a].w = (Vector3.Dot(Vector3.Cross(n, t), tan2[a]) < 0.0f) ? -1.0f : 1.0f;
		   }
		
		mesh.tangents = tangents;
	}


    /// <summary>
    /// Multiplies each uv2 entry by uvScale component-wise, so (1, 1) scaled by (2, 3) gives (2,
    /// 3). The result is written to the MeshFilter mesh's uv.
    /// </summary>
    public virtual void SetUVScale(Vector2 uvScale)
    {
        Vector2[] uv = p_mesh.uv2;
        for (int i = 0; i < uv.Length; i++)
        {
            uv[i] = Vector2.Scale(uv[i], uvScale);
        }

		if( gameObject != null )
		{
	        MeshFilter meshFilter = gameObject.GetComponent( typeof(MeshFilter) ) as MeshFilter;
			
			p_mesh.name = "Mesh " + gameObject.name;
			if( meshFilter != null )
			{
				meshFilter.mesh.uv = uv;
			}
			else
			{
				VMBaseType.DoErrorStatic("Construction type " + type + " doesn't have a mesh filter attached. Unable to modify UV");
				return;
			}
		}
		else
		{
			VMBaseType.DoErrorStatic("Construction type " + type + " doesn't have a game object attached. Unable to modify UV");
			return;
		}
    }
}
