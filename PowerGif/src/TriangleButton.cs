/*
 * Turns a press on a triangle image into a colour. While the pointer is held, Update maps the
 * mouse to texture pixels and then to a scaled offset from the texture centre. SetTriangleColor
 * weights that offset with Main.Barycentric to blend the selected colour, white and black, passes
 * the result to Main.UpdateSelectedColor and moves a cursor. UpdateInnerColor swaps the base
 * colour and re-blends at the last accepted offset. Start must run first to find Main on the
 * _Scripts object and cache the texture, rect and scale.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TriangleButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IEndDragHandler {
    public RectTransform cursor;
    /// <summary>
    /// Set on pointer down and cleared on pointer up or end of drag; Update samples the mouse only
    /// while it is true.
    /// </summary>
    private bool isDown;
    private int cursorSizeHalf;

    private RectTransform triRT;
    private Texture2D tex;
    private Vector2 localPoint;
    private Rect r;
    private Vector2 triCenter;
    private Vector2 texCenter;
    private float texScale;

    private Color selectedColor = Color.red;
    /// <summary>
    /// Last offset accepted by SetTriangleColor, reused by UpdateInnerColor when the base colour
    /// changes.
    /// </summary>
    private Vector2 innerDelta = Vector2.zero;

    Main main;

    private Image triangleImage;

    void Start() {
        GameObject go = GameObject.Find("_Scripts");
        if(go != null) {
            main = go.GetComponent<Main>();
        }

        triangleImage = GetComponent<Image>();
        triangleImage.material.SetColor("_Color", selectedColor);

        triRT = GetComponent<RectTransform>();
        tex = triangleImage.sprite.texture;
        r = triRT.rect;
        triCenter = new Vector2(triRT.anchoredPosition.x + triRT.sizeDelta.x / 2.0f, triRT.anchoredPosition.y + triRT.sizeDelta.y / 2.0f);
        texCenter = new Vector2(tex.width / 2.0f, tex.height / 2.0f);
        // A pixel offset of 0.3490566 times the rect width scales to 0.2; for a 200-wide rect,
        // about 69.8 pixels maps to 0.2, giving texScale of roughly 0.00287.
        float trikorrekt_a_mitte_bis_spitze = 0.3490566f * triRT.sizeDelta.x;
        texScale = 0.2f / trikorrekt_a_mitte_bis_spitze;

        // Half the cursor width, subtracted later so the cursor sits offset from the mouse by that
        // amount.
        cursorSizeHalf = (int)(cursor.sizeDelta.x / 2);

        cursor.gameObject.SetActive(false);
    }

    void Update() {
        if(isDown) {
            cursor.gameObject.SetActive(true);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(triRT, Input.mousePosition, null, out localPoint);
            // The local point is measured from the rect's corner and scaled to texture pixels,
            // then clamped; for a 200-wide rect over a 512-wide texture, x 50 past the left edge
            // becomes pixel 128.
            int pixelX = Mathf.Clamp((int)((localPoint.x - r.x) * tex.width / r.width), 0, tex.width);
            int pixelY = Mathf.Clamp((int)((localPoint.y - r.y) * tex.height / r.height), 0, tex.height);
            Vector2 localPixelDelta = new Vector2((pixelX - tex.width / 2f) * texScale, (pixelY - tex.height / 2f) * texScale);
            SetTriangleColor(localPixelDelta);
        } else {
            cursor.gameObject.SetActive(false);
        }
    }

    private void SetTriangleColor(Vector2 delta) {
        float lambda1 = 0;
        float lambda2 = 0;
        float lambda3 = 0;
        Main.Barycentric(delta, ref lambda1, ref lambda2, ref lambda3);
        // Accepts offsets inside the triangle plus some slack: lambda1 must be non-negative, while
        // lambda2 and lambda3 may drop to -0.32. Outside that, the colour, cursor and stored
        // offset all stay unchanged.
        if(lambda1 >= 0 && lambda2 >= -0.32f && lambda3 >= -0.32f) {
            Vector3 col_selected = new Vector3(selectedColor.r, selectedColor.g, selectedColor.b);
            Vector3 col_black = new Vector3(0f, 0f, 0f);
            Vector3 col_white = new Vector3(1f, 1f, 1f);

            // lambda1 weights the selected colour, lambda2 white, lambda3 black.
            Vector3 col = lambda1 * col_selected + lambda3 * col_black + lambda2 * col_white;
            // Each channel is clamped because negative weights or weight sums above 1 can push the
            // blend outside 0 to 1.
            Color localCol = new Color(Mathf.Clamp(col.x,0,1), Mathf.Clamp(col.y, 0, 1), Mathf.Clamp(col.z, 0, 1));
            main.UpdateSelectedColor(localCol);
            cursor.anchoredPosition = new Vector2(Input.mousePosition.x - cursorSizeHalf, Input.mousePosition.y - cursorSizeHalf);
            innerDelta = delta;
        }
    }

    public void UpdateInnerColor(Color newColor) {
        selectedColor = newColor;

        triangleImage.material.SetColor("_Color", selectedColor);
        // Re-blending at the stored offset lets the output follow the new base colour without
        // pointer movement; this also calls UpdateSelectedColor and moves the cursor to the
        // current mouse position.
        SetTriangleColor(innerDelta);
    }

    public void OnPointerDown(PointerEventData data) {
        isDown = true;
    }

    public void OnPointerUp(PointerEventData data) {
        isDown = false;
    }

    public void OnEndDrag(PointerEventData data) {
        isDown = false;
    }
}
