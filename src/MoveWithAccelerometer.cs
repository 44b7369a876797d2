/*
 * Shifts the object from its starting local position opposite to device acceleration, keeping its
 * depth fixed.
 */
using UnityEngine;

public class MoveWithAccelerometer : MonoBehaviour
{
  private Vector3 originalLocalPosition;

  private void Start() {
    originalLocalPosition = transform.localPosition;
  }
  private void Update() {
    // For example, an acceleration x of 0.1 moves it by -1 in x.
    Vector3 articulation = Input.acceleration * -10f;
    articulation.z = 0;

    transform.localPosition = originalLocalPosition + articulation;
  }
}
