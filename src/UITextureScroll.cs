using UnityEngine;

/// <summary>
/// Scroll the UV rect of a UITexture
/// </summary>
public class UITextureScroll : MonoBehaviour
{
    [SerializeField]
    private Vector2 scrollSpeed;

    private UITexture uiTexture;

    private void Start()
    {
        // Requires a UITexture on the same object, or Update fails.
        uiTexture = GetComponent<UITexture>();
    }

    private void Update()
    {
        Rect offset = uiTexture.uvRect;
        Vector2 uv;
        uv.x = offset.x + scrollSpeed.x*Time.deltaTime;
        uv.y = offset.y + scrollSpeed.y * Time.deltaTime; 

        // modulo 1 is necessary for offset scrolling. Failing to do it can result in max precision loss between expensive calls to SetTextureOffset.
        uv.x = uv.x - (int)uv.x;
        uv.y = uv.y - (int)uv.y;
        
        offset.x = uv.x;
        offset.y = uv.y;
        uiTexture.uvRect = offset;
    }
}
