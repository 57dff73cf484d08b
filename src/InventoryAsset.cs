/*
 * Drags and turns a placed object with the mouse, then tells the page where it ended up. Picked
 * starts an interaction: it finds the object's top-most ancestor, parents it under a helper
 * transform at the object's pivot, builds a drag plane through the picked point and enables the
 * component. DoUpdate must then be called each frame with the same mouse button. It moves or
 * rotates from the plane hit and, once the button is released, detaches the hierarchy and disables
 * itself. ItemMovedNotification reads the final pose from that ancestor, so it needs a prior
 * Picked.
 */
using UnityEngine;

public class InventoryAsset : VMBaseType
{

    public bool userCanMove = true;

    /// <summary>
    /// Selects which Euler angle ItemMovedNotification reports as the rotation.
    /// </summary>
    public ConstructionType sticksTo;

    public Vector3 rotateGizmoPosition = Vector3.zero;
    public Vector3 rotateGizmoScale = Vector3.one;
    public Vector3 moveGizmoPosition = Vector3.up;
    public Vector3 moveGizmoScale = Vector3.one;
    /// <summary>
    /// Local axis the object turns about; it is also the normal of the drag plane.
    /// </summary>
    public Vector3 rotateNormal = Vector3.up;

    public bool doorIsOpenable;

    private bool doMove;
    private Plane intersectionPlane;
    /// <summary>
    /// Last plane hit in world space, used as the reference for the next move or rotate step.
    /// </summary>
    private Vector3 oPoint;
    private float dist;
    private Transform helper;
    private Transform rootTransform;

    public void Picked(Vector3 point, bool move, Transform helper)
    {
        doMove = move;
        this.helper = helper;
        oPoint = point;
        rootTransform = pTransform;
        // Climbs to the top-most ancestor, which is the whole placed hierarchy. The do-while
        // requires the object to have at least one parent.
        do
        {
            rootTransform = rootTransform.parent;
        } while (rootTransform.parent != null);

        helper.position = pTransform.position;
        // Points the helper's forward along the rotation axis, so DoRotate can read angles from
        // local x and y.
        helper.LookAt(pTransform.position + pTransform.TransformDirection(rotateNormal));

        // With the root parented under the helper, turning the helper swings the whole hierarchy
        // about the object's pivot.
        rootTransform.parent = helper;

        intersectionPlane = new Plane(pTransform.TransformDirection(rotateNormal), point);
        enabled = true;
    }

    public void DoUpdate(int mouseButton)
    {
        if (!Input.GetMouseButton(mouseButton))
        {
            // Releasing the button ends the interaction: the root returns to the scene root at its
            // new pose and per-frame work stops.
            rootTransform.parent = null;
            enabled = false;

            return;
        }

        Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);

        if (intersectionPlane.Raycast(mouseRay, out dist))
        {
            if (doMove)
            {
                oPoint = DoMove(mouseRay.origin + mouseRay.direction * dist);
            }
            else
            {
                oPoint = DoRotate(mouseRay.origin + mouseRay.direction * dist);
            }
        }
    }

    private Vector3 DoRotate(Vector3 iPoint)
    {
        Vector3 oi_point = iPoint;

        iPoint = helper.InverseTransformPoint(iPoint);
        oPoint = helper.InverseTransformPoint(oPoint);

        // Angles are measured from local y within the plane. Example: previous point at local (0,
        // 1) and new point at (1, 0) give r2 = 0 and r1 = 90°, so the helper turns 90° about
        // -forward and the object follows the cursor.
        float r1 = Mathf.Atan2(iPoint.x, iPoint.y);
        float r2 = Mathf.Atan2(oPoint.x, oPoint.y);

        helper.Rotate(-Vector3.forward, (r1 - r2) * Mathf.Rad2Deg);
        return oi_point;
    }

    private Vector3 DoMove(Vector3 iPoint)
    {
        // Shifts the whole hierarchy by the cursor's movement on the plane, so the picked point
        // stays under the cursor.
        rootTransform.Translate(iPoint - oPoint, Space.World);
        return iPoint;
    }

    public void DoorOpenable(bool openable)
    {
        doorIsOpenable = openable;
    }

    public void ItemMovedNotification()
    {
        Vector3 position = rootTransform.position;
        Vector3 rotation = rootTransform.eulerAngles;

        float rot = 0;
        // Floor and ceiling items turn about the vertical axis, while wall items roll about their
        // facing axis, matching how Inventory.Sticky applies rotation.
        if (sticksTo == ConstructionType.Floor)
        {
            rot = rotation.y;
        }
        else if (sticksTo == ConstructionType.Ceiling)
        {
            rot = rotation.y;
        }
        else if (sticksTo == ConstructionType.Wall)
        {
            rot = rotation.z;
        }

        // The id is read from this object, not from the root. Without it, -1 is sent and an error
        // is raised.
        ObjectIDHolder id = GetComponent(typeof(ObjectIDHolder)) as ObjectIDHolder;
        if (id == null)
        {
            DoErrorStatic("Unable to get ObjectIDHolder id from moved object ("+rootTransform.name+" -> "+name+")");
            Application.ExternalCall("norlelioItemMoved", -1, position.x, position.y, position.z, rot);
        }
        else
        {
            Application.ExternalCall("norlelioItemMoved", id.id, position.x, position.y, position.z, rot);
        }
    }
}
