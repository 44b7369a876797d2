// Menu base class.
using UnityEngine;

/// <summary>
/// Base for menu screens: adds a back button in Start and, while no load, popup or menu transition
/// is running, maps Escape and Brake to DoBack and Menu to DoContextMenu.
/// </summary>
public class Menu : MonoBehaviour {

  public float nextMenuAnimationDelay;
  public float prevMenuAnimationDelay;

  public bool addBackButton = true;
  [HideInInspector] public bool deactivateOnPushOut = true;
  [HideInInspector] public bool destroyOnPopOut = true;
  [HideInInspector] public bool enableMenuAnimations = true;
  
  // Use this for initialization
  protected virtual void Start () {
    // Add the back button if requested
    if (this.addBackButton && transform.Find("Back") == null)
    {
      Object backButtonPrefab = GameResources.LoadPrefab("Back");
      GameObject backButtonInstance = Object.Instantiate(backButtonPrefab) as GameObject;
      backButtonInstance.name = backButtonPrefab.name;

      GameObjectTools.AddChild(transform, backButtonInstance.transform);

      // Set the anchor camera to the first camera up the hierarchy
      // whose culling mask contains the back button's layer.
      UIAnchor anchor = backButtonInstance.GetComponent<UIAnchor>();
      // The back button's layer as a bit, so layer 5 gives mask 32; a camera qualifies only if its
      // culling mask includes that bit.
      int mask = 1 << backButtonInstance.layer;
      // Starts at the button itself and climbs to the root; if no camera matches, the anchor keeps
      // its prefab camera.
      for (Transform p = backButtonInstance.transform; p != null; p = p.parent)
      {
        Debug.Log(p.gameObject);
        Camera attemptCamera = p.camera;
        if (attemptCamera != null &&
          (attemptCamera.cullingMask & mask) != 0)
        {
          anchor.uiCamera = attemptCamera;
          break;
        }
      }
    }
  }

  public virtual void StashRestore()
  {
  }

  public virtual void OnEnter()
  {
  }

  public virtual void OnExit()
  {
  }

  protected virtual void OnClickBack()
  {
    MenuSystem.instance.Pop(null);
  }

  protected virtual void DoBack()
  {
    MenuSystem.instance.Pop(null);
  }

  protected virtual void DoContextMenu()
  {
  }

  protected virtual void DoNextMenu()
  {
  }
    
  // Update is called once per frame
  protected virtual void Update () 
  {
    if (!SceneLoader.isLoading
    && PopupSystem.instance.IsEmpty()
    && !MenuSystem.instance.IsTransitioning()
    ) {
      // Escape, Menu and Brake are exclusive in one frame, so Escape and Brake released together
      // call DoBack once.
      if (Input.GetKeyUp(KeyCode.Escape))
      {
        DoBack();
      }
      else if (Input.GetKeyUp(KeyCode.Menu))
      {
        DoContextMenu();
      }
      else if (Drasania.Input.GetButtonUp("Brake"))
        DoBack();
    }
  }
}
