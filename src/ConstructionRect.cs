/*
 * Stores a quad's four corners as twelve floats exposed as Vector3 properties, and converts them
 * to and from text. ToSaveString writes the twelve values in invariant culture, separated by
 * semicolons, in corner order top-left, top-right, bottom-left, bottom-right. FromSaveString and
 * SetFromArr read that same order back. UVToPoint and Offset derive points and new rects from the
 * corners.
 */
using UnityEngine;
using System;
using System.Globalization;

public struct ConstructionRect
{
	/// <summary>
	/// x1-z1 hold topLeft, x2-z2 topRight, x3-z3 bottomLeft and x4-z4 bottomRight.
	/// </summary>
	public float x1, y1, z1,
				x2, y2, z2,
				x3, y3, z3,
				x4, y4, z4;

    /// <summary>
    /// Chaining to this() zero-initializes every field, which a struct constructor needs before it
    /// may call the property setters.
    /// </summary>
    public ConstructionRect(Vector3 topLeft, Vector3 topRight, Vector3 bottomLeft, Vector3 bottomRight) : this()
    {
        this.topLeft = topLeft;
        this.topRight = topRight;
        this.bottomLeft = bottomLeft;
        this.bottomRight = bottomRight;
    }

    /// <summary>
    /// Each getter builds a new Vector3, so changing a returned vector does not change the rect; a
    /// corner changes only through its setter.
    /// </summary>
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

    /// <summary>
    /// Formats with the current culture, so the numbers can differ from ToSaveString's invariant
    /// format.
    /// </summary>
    public override string ToString()
    {
        return "TL [" + x1 + "," + y1 + "," + z1 + "], "
            + "TR [" + x2 + "," + y2 + "," + z2 + "], "
            + "BL [" + x3 + "," + y3 + "," + z3 + "], "
            + "BR [" + x4 + "," + y4 + "," + z4 + "]";
    }

    /// <summary>
    /// Needs at least twelve semicolon-separated values. Fewer throws IndexOutOfRangeException, a
    /// non-numeric entry throws FormatException, and entries after the twelfth are ignored.
    /// </summary>
    public static ConstructionRect FromSaveString(string s)
    {
        ConstructionRect rect = new ConstructionRect();
        string[] vals = s.Split(';');
        rect.x1 = float.Parse(vals[0], CultureInfo.InvariantCulture);
        rect.y1 = float.Parse(vals[1], CultureInfo.InvariantCulture);
        rect.z1 = float.Parse(vals[2], CultureInfo.InvariantCulture);

        rect.x2 = float.Parse(vals[3], CultureInfo.InvariantCulture);
        rect.y2 = float.Parse(vals[4], CultureInfo.InvariantCulture);
        rect.z2 = float.Parse(vals[5], CultureInfo.InvariantCulture);

        rect.x3 = float.Parse(vals[6], CultureInfo.InvariantCulture);
        rect.y3 = float.Parse(vals[7], CultureInfo.InvariantCulture);
        rect.z3 = float.Parse(vals[8], CultureInfo.InvariantCulture);

        rect.x4 = float.Parse(vals[9], CultureInfo.InvariantCulture);
        rect.y4 = float.Parse(vals[10], CultureInfo.InvariantCulture);
        rect.z4 = float.Parse(vals[11], CultureInfo.InvariantCulture);

        return rect;
    }

    /// <summary>
    /// Matches FromSaveString's order and culture. For example, every coordinate 0.5 writes "0.5"
    /// twelve times whatever the machine's decimal separator.
    /// </summary>
    public string ToSaveString()
    {
        IFormatProvider invariant = CultureInfo.InvariantCulture;
        return ""
            + x1.ToString(invariant) + ";" + y1.ToString(invariant) + ";" + z1.ToString(invariant) + ";"
            + x2.ToString(invariant) + ";" + y2.ToString(invariant) + ";" + z2.ToString(invariant) + ";"
            + x3.ToString(invariant) + ";" + y3.ToString(invariant) + ";" + z3.ToString(invariant) + ";"
            + x4.ToString(invariant) + ";" + y4.ToString(invariant) + ";" + z4.ToString(invariant);
    }

    /// <summary>
    /// Needs twelve values starting at firstIndex, so firstIndex 2 requires at least 14 entries.
    /// With fewer, it reports the count and all entries through DoErrorStatic and leaves the rect
    /// unchanged. As a mutating struct method, it changes only the variable it is called on.
    /// </summary>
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

    /// <summary>
    /// For example, uv (0, 0) gives bottomLeft, (1, 1) gives topRight, and (0.5, 0.5) gives the
    /// average of all four corners.
    /// </summary>
    public Vector3 UVToPoint(Vector2 uv)
    {
        //only works on Quads, not on triangles!
        
        //vertical interpolation: lerp between lefts based on uv.y, then lerp between rghts based on uv.y, then lerp between those based on uv.x

        return (uv.y * topLeft + (1 - uv.y) * bottomLeft) * (1 - uv.x) + (uv.y * topRight + (1 - uv.y) * bottomRight) * uv.x;
    }

    /// <summary>
    /// Returns a translated copy and leaves this rect unchanged.
    /// </summary>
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
