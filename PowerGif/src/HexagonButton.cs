/*
 * Turns a hexagon-shaped image into a hue picker. Pointer down, up and end-drag set or clear
 * isDown, and while it is set each Update moves the cursor along the hexagon border at the
 * pointer's angle around the center. It also sends that angle as a full-saturation hue to the Main
 * component under _Scripts. Update depends on the rect, texture, centers and corners that Start
 * caches.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HexagonButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IEndDragHandler
{
    /// <summary>
    /// Hexagon corners as offsets from its center, filled clockwise from the top-left in Start;
    /// each consecutive pair, wrapping v[5] to v[0], is one edge the cursor moves along.
    /// </summary>
    Vector2[] v = new Vector2[6];
    public RectTransform cursor;
    bool isDown = false;

    int cursorSizeHalf;
    RectTransform hexRT;
    Vector2 localPoint;
    Texture2D tex;
    Rect r;
    Vector2 hexCenter;
    Vector2 texCenter;
    Main _mainScript;

    void Awake()
    {
        // With a threshold of 1, only fully opaque sprite pixels receive pointer events, so the
        // transparent area around the hexagon does not start a pick.
        GetComponent<Image>().alphaHitTestMinimumThreshold = 1f;
    }

    // Use this for initialization
    void Start()
    {

        GameObject scriptsObj = GameObject.Find("_Scripts");
        if (scriptsObj != null)
        {
            _mainScript = scriptsObj.GetComponent<Main>();
        }

        Image img = GetComponent<Image>();
        hexRT = GetComponent<RectTransform>();
        tex = img.sprite.texture;
        r = hexRT.rect;
        hexCenter = new Vector2((hexRT.anchoredPosition.x + hexRT.sizeDelta.x / 2), (hexRT.anchoredPosition.y + hexRT.sizeDelta.y / 2));
        texCenter = new Vector2(tex.width / 2f, tex.height / 2f);

        // Corners sit at 0.224 and 0.448 of the rect size; for a 100x100 rect v[0] is (-22.4,
        // 44.8) and v[2] is the right point (44.8, 0).
        v[0] = new Vector2(-0.224f * hexRT.sizeDelta.x, 0.448f * hexRT.sizeDelta.y);
        v[1] = new Vector2(0.224f * hexRT.sizeDelta.x, 0.448f * hexRT.sizeDelta.y);
        v[2] = new Vector2(0.448f * hexRT.sizeDelta.x, 0 * hexRT.sizeDelta.y);
        v[3] = new Vector2(0.224f * hexRT.sizeDelta.x, -0.448f * hexRT.sizeDelta.y);
        v[4] = new Vector2(-0.224f * hexRT.sizeDelta.x, -0.448f * hexRT.sizeDelta.y);
        v[5] = new Vector2(-0.448f * hexRT.sizeDelta.x, 0 * hexRT.sizeDelta.y);

        cursorSizeHalf = (int)(cursor.sizeDelta.x / 2);
        cursor.gameObject.SetActive(false);
    }


    // Update is called once per frame
    void Update()
    {
        if (isDown == true)
        {
            cursor.gameObject.SetActive(true);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(hexRT, Input.mousePosition, null, out localPoint);
            // Rescales the local point from rect units to texture pixels; for a 200-wide rect and
            // a 512-wide texture, a point 100 units from the left edge gives x = 256.
            int x = Mathf.Clamp((int)((localPoint.x - r.x) * tex.width / r.width), 0, tex.width);
            int y = Mathf.Clamp((int)((localPoint.y - r.y) * tex.height / r.height), 0, tex.height);
            // Atan2 receives the horizontal offset first, so the angle runs clockwise from
            // straight up: pointer above center gives 360, right gives 90, below 180, left 270.
            float angle = Mathf.Atan2(texCenter.x - x, texCenter.y - y) * 180 / Mathf.PI + 180;
            float norm = angle + 30;
            if (norm > 359)
                norm = norm - 360;
            float sub = 0;
            Vector2 p0 = Vector2.zero;
            Vector2 p1 = Vector2.zero;
            // The +30 shift makes each 60-degree sector pick one edge, and sub is the fraction
            // along it; angle 90 gives norm 120 and sub 0, exactly v[2], while angle 360 wraps to
            // 30, the middle of the top edge.
            if (norm < 60)
            {
                p0 = v[0];
                p1 = v[1];
                sub = (norm - 0f) / 60;
            }
            else if (norm < 120)
            {
                p0 = v[1];
                p1 = v[2];
                sub = (norm - 60) / 60;
            }
            else if (norm < 180)
            {
                p0 = v[2];
                p1 = v[3];
                sub = (norm - 120f) / 60;
            }
            else if (norm < 240)
            {
                p0 = v[3];
                p1 = v[4];
                sub = (norm - 180f) / 60;
            }
            else if (norm < 300)
            {
                p0 = v[4];
                p1 = v[5];
                sub = (norm - 240f) / 60;
            }
            else
            {
                p0 = v[5];
                p1 = v[0];
                sub = (norm - 300f) / 60;
            }
            Vector2 interpCursorPosition = Vector2.Lerp(p0, p1, sub);

            // Corner offsets are relative to hexCenter; half the cursor width is subtracted on
            // both axes to place the cursor around the edge point.
            cursor.anchoredPosition = new Vector2(interpCursorPosition.x + hexCenter.x - cursorSizeHalf, interpCursorPosition.y + hexCenter.y - cursorSizeHalf);

            // Hue is angle/360, so the cursor position and the sent color follow the same angle.
            Color col = Main.HSVToRGB((angle) / 360f, 1, 1);
            _mainScript.UpdateOuterColor(col);
        }
        else
        {
            cursor.gameObject.SetActive(false);

        }
    }

    //for mouse down
    public void OnPointerDown(PointerEventData data)
    {
        isDown = true;
    }

    public void OnPointerUp(PointerEventData data)
    {
        isDown = false;
    }

    public void OnEndDrag(PointerEventData data)
    {
        // Ending a drag also releases the picker, so the next Update hides the cursor.
        isDown = false;
    }

}
