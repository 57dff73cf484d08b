using UnityEngine;

public class Placeholder : VMBaseType
{
    private float p_progression;
    private Rect guiRect;

    public GUISkin guiSkin;
    public Vector3 guiOffset = Vector3.up * 3;

    public string loadingText = "Loading...";

    /// <summary>
    /// Values above 1 wrap to 0, so the bar restarts instead of overflowing. Values below 0 are
    /// stored as given.
    /// </summary>
    public float progression
    {
        get
        {
            return p_progression;
        }
        set
        {
            p_progression = value;
            if (p_progression > 1f)
            {
                p_progression = 0f;
            }
        }
    }

    private void OnGUI()
    {
        if (guiSkin != null)
        {
            GUI.skin = guiSkin;
        }

        // Projects a point guiOffset above the object. GUI coordinates start at the top edge while
        // screen coordinates start at the bottom, hence the flip of y.
        Vector3 screenPos = Camera.main.WorldToScreenPoint(pTransform.position + guiOffset);

        guiRect.x = screenPos.x;
        guiRect.y = Camera.main.pixelHeight - screenPos.y;
        guiRect.width = 65;
        guiRect.height = 50;


        GUILayout.BeginArea(guiRect);
        GUILayout.Label(loadingText);
        GUILayout.HorizontalScrollbar(0f, p_progression, 0f, 1f);
        GUILayout.FlexibleSpace();//fill in the blank(invisible)
        GUILayout.EndArea();
    }

    private void Update()
    {

    }

}
