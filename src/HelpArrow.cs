/*
 * Shows or hides the child object named "Arrow" using seen flags kept in the PrivateProfile
 * singleton under keys built from "helparrow" plus the id. Each time the arrow is enabled, it
 * shows only if its own id is unseen and, unless ordering is ignored, the ids "0" up to ordering -
 * 1 have all been seen. Clicking the target MenuButton marks the id as seen and hides the arrow.
 */
using UnityEngine;

public class HelpArrow : MonoBehaviour {
    public int ordering;
    public bool ignoreOrdering;
    public string id;

    [SerializeField]
    private MenuButton targetButton;

    private static string seenId = "helparrow";

    /// <summary>
    /// The old button's clickListener is cleared before the new one is wired, so a replaced button
    /// stops calling this arrow; clearing or assigning overwrites any other listener on that
    /// button.
    /// </summary>
    public void SetTargetButton(MenuButton target) {
        if (targetButton != null) {
            targetButton.clickListener = null;
        }
        targetButton = target;
        if (targetButton != null) {
            targetButton.clickListener = OnTargetButtonClicked;
        }
    }

    private GameObject m_theArrow;
    public GameObject theArrow {
        get {
            // The lookup repeats on each access while no "Arrow" child is found, and is cached
            // once one is.
            if (m_theArrow == null) {
                Transform theArrowObj = transform.Find("Arrow");
                m_theArrow = theArrowObj != null ? theArrowObj.gameObject : null;
            }
            return m_theArrow;
        }
    }

    void Awake() {
        if (ordering < 0) {
            Debug.LogError("UI Help Arrows must have positive ordering: " + ordering + " (on " + transform.parent.gameObject.name + ")");
        }

        // Negating keeps a derived id below zero: ordering 3 becomes id "-3", which IsAllSeen,
        // counting down to "0", never checks.
        if (ignoreOrdering) {
            ordering = -ordering;
        }

        if (string.IsNullOrEmpty(id)) {
            id = ordering.ToString();
        }
    }

    void Start() {
        SetTargetButton(targetButton);
    }

    void OnEnable() {
        EnableInTurn();
    }

    void DisableIfSeen() {
        if (IsSeen(id)) {
            Hide();
        } else {
            Show();
        }
    }

    void EnableInTurn() {
        // For ordering 2 the arrow needs "1" and "0" seen first; ordering 0 calls IsAllSeen(-1),
        // which returns true at once.
        if (ignoreOrdering || IsAllSeen(ordering - 1)) {
            if (!IsSeen(id)) {
                Show();
            } else {
                Hide();
            }
        } else {
            Hide();
        }
    }

    static bool IsAllSeen(int upTo) {
        for (int i = upTo; i >= 0; --i) {
            if (!IsSeen(i.ToString())) {
                return false;
            }
        }
        return true;
    }

    void OnTargetButtonClicked(MenuButton button) {
        if (!IsSeen(id)) {
            MarkAsSeen();
            Hide();
        }
    }

    static bool IsSeen(string id) {
        return MonoSingleton<PrivateProfile>.instance.HasSeen(seenId + id);
    }

    void MarkAsSeen() {
        MonoSingleton<PrivateProfile>.instance.DidSee(seenId + id);
    }

    void Show() {
        if (theArrow != null) {
            theArrow.SetActive(true);
        }
    }

    void Hide() {
        if (theArrow != null) {
            theArrow.SetActive(false);
        }
    }
}
