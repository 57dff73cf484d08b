using UnityEngine;
using System;

public struct ConstructionRect
{
	public float x1, y1, z1,
				x2, y2, z2,
				x3, y3, z3,
				x4, y4, z4;

    public ConstructionRect(Vector3 topLeft, Vector3 topRight, Vector3 bottomLeft, Vector3 bottomRight) : this()
    {
        this.topLeft = topLeft;
        this.topRight = topRight;
        this.bottomLeft = bottomLeft;
        this.bottomRight = bottomRight;
    }

    public Vector3 topLeft 
	{ 
		get
		{
			return new Vector3( x1, y1, z1 );
		}
		set
        {
            x1 = value.x;
            y1 = value.y;
            z1 = value.z;
        }
	}

    public Vector3 topRight
    {
        get
        {
            return new Vector3(x2, y2, z2);
        }
        set
        {
            x2 = value.x;
            y2 = value.y;
            z2 = value.z;
		}
	}

    public Vector3 bottomLeft
    {
        get
        {
            return new Vector3(x3, y3, z3);
        }
        set
        {
            x3 = value.x;
            y3 = value.y;
            z3 = value.z;
        }
	}

    public Vector3 bottomRight
    {
        get
        {
            return new Vector3(x4, y4, z4);
        }
        set
        {
            x4 = value.x;
            y4 = value.y;
            z4 = value.z;
        }
    }

    public override string ToString()
    {
        return "TL [" + x1 + "," + y1 + "," + z1 + "], "
            + "TR [" + x2 + "," + y2 + "," + z2 + "], "
            + "BL [" + x3 + "," + y3 + "," + z3 + "], "
            + "BR [" + x4 + "," + y4 + "," + z4 + "]";
    }

    public static ConstructionRect FromSaveString(string s)
    {
        ConstructionRect rect = new ConstructionRect();
        string[] vals = s.Split(';');
        rect.x1 = float.Parse(vals[0]);
        rect.y1 = float.Parse(vals[1]);
        rect.z1 = float.Parse(vals[2]);

        rect.x2 = float.Parse(vals[3]);
        rect.y2 = float.Parse(vals[4]);
        rect.z2 = float.Parse(vals[5]);

        rect.x3 = float.Parse(vals[6]);
        rect.y3 = float.Parse(vals[7]);
        rect.z3 = float.Parse(vals[8]);

        rect.x4 = float.Parse(vals[9]);
        rect.y4 = float.Parse(vals[10]);
        rect.z4 = float.Parse(vals[11]);

        return rect;
    }

    public string ToSaveString()
    {
        return ""
            + x1 + ";" + y1 + ";" + z1 + ";"
            + x2 + ";" + y2 + ";" + z2 + ";"
            + x3 + ";" + y3 + ";" + z3 + ";"
            + x4 + ";" + y4 + ";" + z4;
    }

    public void SetFromArr(string[] args, int firstIndex)
    {
        if (args.Length < firstIndex + 12)
        {
            string arr = args.Length + " vs " + firstIndex + "\n";
            foreach (string a in args)
            {
                arr += a + "\n";
            }
            VMBaseType.DoErrorStatic("Set constructed rect from arr failed: to few arguments: " + arr);
            return;
        }
        int i = firstIndex;
        x1 = VMBaseType.ToFloat(args[i++]);
        y1 = VMBaseType.ToFloat(args[i++]);
        z1 = VMBaseType.ToFloat(args[i++]);

        x2 = VMBaseType.ToFloat(args[i++]);
        y2 = VMBaseType.ToFloat(args[i++]);
        z2 = VMBaseType.ToFloat(args[i++]);

        x3 = VMBaseType.ToFloat(args[i++]);
        y3 = VMBaseType.ToFloat(args[i++]);
        z3 = VMBaseType.ToFloat(args[i++]);

        x4 = VMBaseType.ToFloat(args[i++]);
        y4 = VMBaseType.ToFloat(args[i++]);
        z4 = VMBaseType.ToFloat(args[i]);
    }

    public Vector3 UVToPoint(Vector2 uv)
    {
        //only works on Quads, not on triangles!
        
        //vertical interpolation: lerp between lefts based on uv.y, then lerp between rghts based on uv.y, then lerp between those based on uv.x

        return (uv.y * topLeft + (1 - uv.y) * bottomLeft) * (1 - uv.x) + (uv.y * topRight + (1 - uv.y) * bottomRight) * uv.x;
    }

    public ConstructionRect Offset(Vector3 move)
    {
        return new ConstructionRect {
            topLeft = topLeft + move,
            topRight = topRight + move,
            bottomLeft = bottomLeft + move,
            bottomRight = bottomRight + move
        };
    }
}
