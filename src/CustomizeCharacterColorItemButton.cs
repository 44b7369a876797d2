/*
 * Tints a swatch with its primary color and stores the swatch's data as four positional arguments
 * on the attached MenuButton.
 */
using UnityEngine;

public class CustomizeCharacterColorItemButton : MonoBehaviour
{
    [SerializeField] UISprite background;

    public void Init(Color32 primary, Color32 secondary, string purchaseId, string packName)
    {
        background.color = primary;
        // A MenuButton must be on the same GameObject.
        MenuButton menuButton = GetComponent<MenuButton>();
        // Argument order is primary hex, secondary hex, purchase id, pack name.
        menuButton.SetArgument(0, ColorUtil.ColorToHex(primary));
        menuButton.SetArgument(1, ColorUtil.ColorToHex(secondary));
        menuButton.SetArgument(2, purchaseId);
        menuButton.SetArgument(3, packName);
    }
}
