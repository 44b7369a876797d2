/*
 * Builds a horizontal row of swatches, one per pack color, by cloning a template under the
 * template's parent, tinting each clone and then hiding the template.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomizeCharacterColorPack : MonoBehaviour
{
    [SerializeField] GameObject colorButtonTemplate;

    List<GameObject> colorButtons;

    public void Init(CustomizeCharacter.Category.ColorPack pack)
    {
        for (int i = 0; i < pack.colors.Count; i++)
        {
            Color color = pack.colors[i];
            GameObject obj = Instantiate(colorButtonTemplate) as GameObject;
            
            Vector3 position = colorButtonTemplate.transform.localPosition;
            // Swatches are 60 units apart, so the color at i = 2 sits 120 units right of the
            // template.
            position.x += 60 * i;
            obj.transform.localPosition = position;

            GameObjectTools.AddChild(colorButtonTemplate.transform.parent, obj.transform);

            UISprite sprite = obj.GetComponent<UISprite>();
            sprite.color = color;
        }

        colorButtonTemplate.SetActive(false);
    }
}
