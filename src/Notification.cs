/*
 * Base for notification signs with title and description labels; Reset activates the sign's
 * object.
 */
using UnityEngine;

public class Notification : MonoBehaviour
{
    [SerializeField] protected UILabel title;
    [SerializeField] protected UILabel description;

    public virtual void Reset()
    {
        gameObject.SetActive(true);
    }
}
