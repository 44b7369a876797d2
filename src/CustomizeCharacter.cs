using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The character customisation menu (pushed as "CustomizeCharacter"): one widget a colour item
/// (a rider and a bike button), the pro colour pack, and the number plate field. A colour with a
/// purchase key that is not bought opens BuyCustomizeItemPopup instead of being chosen.
/// </summary>
public class CustomizeCharacter : Menu
{
    [SerializeField] List<Category.ColorItem> colorItems;
    [SerializeField] Category.ColorPack colorPack;
    [SerializeField] CustomizeCharacterColorItem colorItemTemplate;
    [SerializeField] CustomizeCharacterColorPack colorPackView;
    [SerializeField] CustomizeCharacterPlateNumber plateNumber;

    protected override void Start()
    {
        base.Start();
        // The template shows the first item; each further item is a clone 60 units below the last.
        for (int i = 0; i < colorItems.Count; i++)
        {
            CustomizeCharacterColorItem item = colorItemTemplate;
            if (i > 0)
            {
                item = GameObjectTools.Instantiate<CustomizeCharacterColorItem>(colorItemTemplate.gameObject);
                GameObjectTools.AddChild(colorItemTemplate.transform.parent, item.transform);
                item.transform.localPosition = colorItemTemplate.transform.localPosition + new Vector3(0f, -60f * i, 0f);
            }
            item.name = "Color" + i;
            item.Init(colorItems[i]);
        }
        colorPackView.Init(colorPack);
    }

    void OnClickRiderColor(MenuButton.ClickEvent e)
    {
        ChooseColor(true, e.arguments);
    }

    void OnClickBikeColor(MenuButton.ClickEvent e)
    {
        ChooseColor(false, e.arguments);
    }

    /// <summary>
    /// arguments: primary hex, secondary hex, purchase key, pack name (CustomizeCharacterColorItemButton).
    /// </summary>
    void ChooseColor(bool rider, List<string> arguments)
    {
        string purchaseKey = arguments[2];
        if (!string.IsNullOrEmpty(purchaseKey) && !MonoSingleton<Purchases>.instance.IsCustomizeItemPurchased(purchaseKey))
        {
            BuyCustomizeItemPopup.Show(arguments[3], purchaseKey, () => ChooseColor(rider, arguments));
            return;
        }
        PublicProfile me = PublicProfile.GetMe();
        me.bikeSkin.SetColor(rider, (Color)ColorUtil.HexToColor(arguments[0]), (Color)ColorUtil.HexToColor(arguments[1]));
        me.UpdateModificationDateAndSave();
        if (!rider)
        {
            GameAchievements.CustomizeChangedBikeColor();
        }
    }

    /// <summary>
    /// Leaving the menu writes the typed plate number to the skin.
    /// </summary>
    public override void OnExit()
    {
        base.OnExit();
        PublicProfile me = PublicProfile.GetMe();
        string plate = plateNumber.input.value;
        if (plate != (me.bikeSkin.numberPlateText ?? string.Empty))
        {
            me.bikeSkin.numberPlateText = plate;
            me.UpdateModificationDateAndSave();
        }
    }

    public class Category
    {
        /// <summary>
        /// One buyable colour pair for the rider and the bike.
        /// </summary>
        [System.Serializable]
        public class ColorItem
        {
            public Color color;
            public Color secondaryColor;
            public string purchaseKey;
            public string name;
        }

        /// <summary>
        /// A pack of colours, shown as one button each.
        /// </summary>
        [System.Serializable]
        public class ColorPack
        {
            public List<Color> colors;
        }
    }
}
