/*
 * Holds inspector references and a layout height for one jam level button.
 */
using UnityEngine;

public class JamMainLevelButton : MonoBehaviour
{
    public UISprite sprFlag;
    public UISprite sprDisabledFlag;
    public UILabel lblBestScore;
    public UILabel lblButtonText;
    public UIImageButton btnButtonImage;
    public MenuButton menuButton;
    public float heightAndMargins;
}
