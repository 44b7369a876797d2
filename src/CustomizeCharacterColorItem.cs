/*
 * Gives the rider and bike swatch buttons the same primary and secondary colors, purchase key and
 * name from one color entry.
 */
using UnityEngine;

public class CustomizeCharacterColorItem : MonoBehaviour
{
    [SerializeField] CustomizeCharacterColorItemButton riderButton;
    [SerializeField] CustomizeCharacterColorItemButton bikeButton;

    public void Init(CustomizeCharacter.Category.ColorItem item)
    {
        Color32 primaryColor = item.color;
        // Both buttons get identical data and differ only in their scene setup.
        riderButton.Init(primaryColor, item.secondaryColor, item.purchaseKey, item.name);
        bikeButton.Init(primaryColor, item.secondaryColor, item.purchaseKey, item.name);
    }

}
