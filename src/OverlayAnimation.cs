using UnityEngine;

/// <summary>
/// Animates an overlay 2D element when its parent menu is animating.
/// </summary>
public class OverlayAnimation : MonoBehaviour
{
  /// <summary>
  /// Amount of time to delay before initiating this animation.
  /// For instance, the delay time of the overlay is normally timed
  /// to just as the camera has moved (on push), since the animation
  /// normally brings the overlay closer to the player.
  /// On exit the delay should be set to 0; there is no diminishing effect
  /// when the camera leaves the menu.
  /// </summary>
  public float startDelay = 0f;

  public Vector3 positionOffset = new Vector3(-1, 1, -5);

  private float delayTimer = 0;
  private Animator animator;

  void Start()
  {
    animator = GetComponent<Animator>();
    // Start always snaps to the offset, whatever position the object had in the scene.
    transform.localPosition = positionOffset;
    delayTimer = startDelay;
    // Only exactly zero starts at once; a negative delay never triggers the animation, because
    // Update counts down only while positive.
    if (delayTimer == 0f)
    {
      animator.SetBool("start", true);
    }
  }

  void Update()
  {
    if (delayTimer > 0f)
    {
      delayTimer -= Time.deltaTime;
      if (delayTimer <= 0f)
      {
        animator.SetBool("start", true);
        // Clamped to zero so the trigger fires once.
        delayTimer = 0;
      }
    }
  }
}
