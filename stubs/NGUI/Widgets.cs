// Stand-in for NGUI's widgets: components that hold their state (text, sprite, colour, depth, order), no drawing.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;
    public int depth;

    public float alpha
    {
        get { return color.a; }
        set { color = new Color(color.r, color.g, color.b, value); }
    }
}

public class UILabel : UIWidget
{
    public string text = string.Empty;
}

public class UI2DSprite : UIWidget
{
    public Sprite sprite2D;
    public float fillAmount = 1f;

    /// <summary>The sprite to show next; shown at once here.</summary>
    public Sprite nextSprite
    {
        get { return sprite2D; }
        set { sprite2D = value; }
    }
}

public class UIPanel : MonoBehaviour
{
    public int depth;
    public int sortingOrder;
    public float alpha = 1f;

    /// <summary>Marks the panel for a redraw: nothing is drawn here.</summary>
    public void SetDirty() { }
}

public class UIProgressBar : MonoBehaviour
{
    public float value;
}

public class UIScrollView : MonoBehaviour
{
    Vector3 origin;

    void Awake() { origin = transform.localPosition; }

    /// <summary>Updates the scroll bars: there are none here.</summary>
    public void UpdatePosition() { }

    /// <summary>Scrolls the content back to where it started.</summary>
    public void ResetPosition()
    {
        transform.localPosition = origin;
    }
}

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;
}

public class UIButton : MonoBehaviour
{
    public GameObject tweenTarget;
}

public class UICamera : MonoBehaviour
{
    public static GameObject selectedObject;

    static UICamera() { EngineHost.OnReset += () => selectedObject = null; }
}

/// <summary>Lays its active children out in cells, in child order, maxPerLine to a line (0: one line).</summary>
public class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }

    public Arrangement arrangement = Arrangement.Horizontal;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;

    void OnEnable() { Reposition(); }

    public void Reposition()
    {
        int i = 0;
        for (int c = 0; c < transform.childCount; c++)
        {
            Transform t = transform.GetChild(c);
            if (!t.gameObject.activeSelf) continue;
            int a = maxPerLine > 0 ? i % maxPerLine : i, b = maxPerLine > 0 ? i / maxPerLine : 0;
            if (arrangement == Arrangement.Vertical) { int s = a; a = b; b = s; }
            t.localPosition = new Vector3(a * cellWidth, -b * cellHeight, t.localPosition.z);
            i++;
        }
    }
}
