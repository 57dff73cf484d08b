/*
 * Shared base for the scene's components. It reports errors to the hosting page through the
 * norlelioError call and to the Unity console, parses page arguments leniently, and caches lookups
 * of its own transform and of the scene's Inventory and Construction. The parse helpers never
 * throw on bad text; they report the problem and return 0 or false, so callers carry on with
 * default values.
 */
using UnityEngine;
using System.Globalization;

public abstract class VMBaseType : MonoBehaviour
{

    protected Transform p_transform;
    protected Inventory p_inventory;
    protected Construction p_construction;

    /// <summary>
    /// When false, errors only become console warnings and the page is not told.
    /// </summary>
    public bool doDebugMessage = true;

    public void DoDebug(string msg)
    {
    }

    public void DoError(int id, string error)
    {
        if (doDebugMessage)
        {
            Application.ExternalCall("norlelioError", id, error);
            Debug.LogError(name + ": " + id + ": " + error);
        }
        else
        {
            Debug.LogWarning(name + ": " + id + ": " + error);
        }
    }

    /// <summary>
    /// Uses the id of the first ObjectIDHolder on this object or its children, or -1 when there is
    /// none.
    /// </summary>
    public void DoError(string error)
    {
        int id = -1;
        ObjectIDHolder holder = GetComponentInChildren(typeof(ObjectIDHolder)) as ObjectIDHolder;
        if (holder != null)
        {
            id = holder.id;
        }
        DoError(id, error);
    }

    public static void DoErrorStatic(string error)
    {
        Application.ExternalCall("norlelioError", -1, error);
        Debug.LogError("Static: " + error);
    }

    /// <summary>
    /// Routes the error through the first VMBaseType on the object or its children so it carries
    /// that object's id; otherwise it is sent with id -1.
    /// </summary>
    public static void DoErrorStatic(GameObject obj, string error)
    {
        VMBaseType holder = obj.GetComponentInChildren(typeof(VMBaseType)) as VMBaseType;
        if (holder != null)
        {
            holder.DoError( error);
        }
        else
        {
            DoErrorStatic(error);
        }
    }

    public static int ToInt(string str)
    {
        int toReturn = 0;

        bool result = int.TryParse(str, out toReturn);

        if (!result)
        {
            DoErrorStatic("Unable to parse ("+str+") into an integer");
            toReturn = 0;
        }

        return toReturn;
    }

    public static float ToFloat(string str)
    {
        float toReturn = 0;

        bool result = float.TryParse(str, NumberStyles.Float, CultureInfo.CurrentCulture, out toReturn);

        if (!result)
        {
            // Retries with commas in place of dots, so "1.5" becomes "1,5" for cultures that use a
            // comma as the decimal separator. The retried text has no dots left, so the recursion
            // goes at most one level deep.
            if(str.IndexOf(".") != -1)
            {
                return ToFloat(str.Replace(".", ","));
            }
            else
            {
                DoErrorStatic("Unable to parse (" + str + ") into a float");
                toReturn = 0;
            }
        }

        return toReturn;
    }

    public static bool ToBool(string str)
    {
        bool toReturn = false;

        bool result = bool.TryParse(str, out toReturn);

        if (!result)
        {
            DoErrorStatic("Unable to parse (" + str + ") into a boolean");
            toReturn = false;
        }

        return toReturn;
    }

    /// <summary>
    /// Caches the transform on first use.
    /// </summary>
    public Transform pTransform
    {
        get
        {
            if (p_transform == null)
            {
                p_transform = transform;
            }
            return p_transform;
        }
    }

    /// <summary>
    /// On a miss, hitPoint is set to origin, so callers must check the return value before using
    /// it.
    /// </summary>
    public bool RaycastSimple(Vector3 origin, Vector3 direction, out Vector3 hitPoint, LayerMask mask)
    {
        RaycastHit hit;
        bool hitFound = Physics.Raycast(
                origin,
                direction,
                out hit,
                Mathf.Infinity,
                mask.value);

        if (hitFound)
        {
            hitPoint = hit.point;
            return true;
        }

        hitPoint = origin;
        return false;
    }

    /// <summary>
    /// Found by a scene search on first use and then cached. While no Inventory exists, the search
    /// repeats on every access and null is returned.
    /// </summary>
    public Inventory pInventory
    {
        get
        {
            if (p_inventory == null)
            {
                p_inventory = FindObjectOfType(typeof(Inventory)) as Inventory;
            }

            return p_inventory;
        }
    }

    public Construction pConstruction
    {
        get
        {
            if (p_construction == null)
            {
                p_construction = FindObjectOfType(typeof(Construction)) as Construction;
            }

            return p_construction;
        }
    }

}
