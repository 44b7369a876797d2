using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The character customisation menu (pushed as "CustomizeCharacter"). So far only its category
/// data is here: the colour items and colour packs that CustomizeCharacterColorItem and
/// CustomizeCharacterColorPack show.
/// </summary>
public class CustomizeCharacter : Menu
{
    public class Category
    {
        /// <summary>
        /// One buyable colour pair for the rider and the bike.
        /// </summary>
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
        public class ColorPack
        {
            public List<Color> colors;
        }
    }
}
