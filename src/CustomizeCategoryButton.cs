using UnityEngine;

/// <summary>
/// Holds references to two category icons only.
/// </summary>
public class CustomizeCategoryButton : MonoBehaviour
{
	public GameObject iconProColors;

	public GameObject iconBikeNumbers;
}
