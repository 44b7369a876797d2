/*
 * Renders a number label or a sprite through a child camera into a 128-by-128 render texture, then
 * copies it into a Texture2D once rendering has settled. CreateOverlay sets up the content, the
 * camera target and the panel scale, and registers the plate in activeRenderings, which spaces the
 * plates 128 units apart along x. Update counts frames in which RenderState saw a render.
 * GetTextureIfReady returns a copy once that count reaches delayFrames, and null before that.
 */
using System.Collections.Generic;
using UnityEngine;

public class RenderPlate : MonoBehaviour
{
  public const int delayFrames = 2;

  const int renderTextureSize = 128;

  public static List<RenderPlate> activeRenderings = new List<RenderPlate>();

  [SerializeField]
  UILabel label;
  [SerializeField]
  UISprite sprite;

  Camera camera;
  UIPanel panel;

  int framesFromCreation;

  RenderState state;

  public Texture2D texture;
  public RenderTexture renderTarget;

  public bool isReady
  {
    get
    {
      // Becomes true after two counted renders, not two frames, because Update counts a frame only
      // when the camera has rendered since the last StartCheck.
      return this.framesFromCreation >= RenderPlate.delayFrames;
    }
  }

  void Update()
  {
    if (this.panel != null && this.state.hasRendered && !this.isReady)
    {
      this.framesFromCreation++;
      this.state.StartCheck();
    }
  }

  public void CreateOverlay(string text, float angle, Vector2 offset = default(Vector2))
  {
    bool isAce = text == "[ACE]";
    bool isRand = text == "[RAND]";

    // Text other than the two tokens is kept only when it is all digits. Trim strips digits from
    // both ends, so "123" leaves nothing and is kept, while "12a3" leaves "a" and is blanked.
    if (!isAce && !isRand && !string.IsNullOrEmpty(text.Trim("0123456789".ToCharArray())))
      text = string.Empty;

    if (!this.state)
    {
      this.state = this.GetComponentInChildren<RenderState>();
      this.state.StartCheck();
    }

    if (!this.camera)
      this.camera = this.GetComponentInChildren<Camera>();

    if (!this.panel)
      this.panel = this.GetComponentInChildren<UIPanel>();

    Quaternion rotation = Quaternion.Euler(new Vector3(0, 0, angle));
    if (isAce)
    {
      this.label.gameObject.SetActive(false);
      Vector3 spritePos = this.sprite.transform.localPosition;
      // The offset is added to the current local position, so repeated calls on one plate add up.
      this.sprite.transform.localPosition = spritePos + (Vector3)offset;
      this.sprite.transform.rotation = rotation;
    }
    else
    {
      this.sprite.gameObject.SetActive(false);
      // Random.Range with ints excludes the maximum, so the label shows 1 to 999.
      this.label.text = isRand ? string.Empty + Random.Range(1, 1000) : text ?? string.Empty;
      Vector3 labelPos = this.label.transform.localPosition;
      this.label.transform.localPosition = labelPos + (Vector3)offset;
      this.label.transform.rotation = rotation;
    }

    float textureScale = Platform.textureScale;
    this.panel.transform.localScale = new Vector3(textureScale, textureScale, textureScale);
    this.panel.Refresh();

    this.renderTarget = new RenderTexture(RenderPlate.renderTextureSize, RenderPlate.renderTextureSize, 16, RenderTextureFormat.ARGB32);
    this.renderTarget.antiAliasing = 1;
    this.renderTarget.useMipMap = false;
    this.camera.targetTexture = this.renderTarget;
    this.camera.aspect = 1;

    activeRenderings.Add(this);
    UpdateRenderingPosition(activeRenderings.Count - 1);
  }

  Texture2D GetOverlay()
  {
    RenderTexture currentRenderTexture = this.camera.targetTexture;
    // Allocates a new Texture2D on each call and reads the camera target's pixels through
    // RenderTexture.active.
    this.texture = new Texture2D(currentRenderTexture.width, currentRenderTexture.height, TextureFormat.ARGB32, false);
    RenderTexture.active = currentRenderTexture;
    this.texture.ReadPixels(new Rect(0, 0, currentRenderTexture.width, currentRenderTexture.height), 0, 0);
    this.texture.Apply(false);
    return this.texture;
  }

  public Texture2D GetTextureIfReady()
  {
    if (isReady)
      return GetOverlay();
    return null;
  }

  static void UpdateRenderingPosition(int index)
  {
    // E.g. the plate at index 2 sits at x 256, which keeps each camera's view apart.
    activeRenderings[index].transform.position = (Vector2)new Vector2(index * RenderPlate.renderTextureSize, 0);
  }

  void OnDestroy()
  {
    activeRenderings.Remove(this);

    // Recomputes positions so the remaining plates close the gap left by the removed one.
    for (int i = 0; i < activeRenderings.Count; i++)
      UpdateRenderingPosition(i);
  }
}

public class RenderState : MonoBehaviour
{
  public bool hasRendered;
  bool startCheck;

  void Start()
  {
    this.hasRendered = false;
  }

  public void StartCheck()
  {
    this.startCheck = true;
    this.hasRendered = false;
  }

  /// <summary>
  /// Unity calls OnPostRender on scripts attached to a camera, so RenderState must sit on the
  /// plate's camera object for hasRendered ever to be set.
  /// </summary>
  void OnPostRender()
  {
    if (this.startCheck)
    {
      this.hasRendered = true;
      this.startCheck = false;
    }
  }
}
