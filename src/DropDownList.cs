using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows a long option list through a fixed pool of cachedEntryCount rows, refilling them as a
/// sliding window over options.
/// </summary>
public class DropDownList : MonoBehaviour {
    public bool isOpen { get; private set; }

    [SerializeField]
    private UILabel displayLabel;
    [SerializeField]
    private DropDownEntry templateEntry;

    [SerializeField]
    private UIScrollView draggablePanel;
    [SerializeField]
    private float height;   // Declared as serialized to avoid having to do this in OnAwake
    private float heightPerItem;

    [SerializeField]
    private int cachedEntryCount = 20;
    private DropDownEntry[] entries;

    private int currentIndex;   // Index of this.options user has selected
    private int loadedMin;  // Index of this.options which is shifted to entries[0], (loadedMin + x) = entries[x] + (some number multiple of entries.Lenth)
    private int loadedCount;    // How many valid entries exist in entries. Should be always equals to options.Count unless options.Count > entries.Length

    private List<string> options = new List<string>();

    public Action<string> onSelect;

    private float waitDuration;

    void Awake() {
        // NGUI does not natively support containerized scroll view :(
        // Therefore, We hack around by creating prefab-esque entries before hand
        entries = new DropDownEntry[cachedEntryCount];

        for (int i = 0; i < cachedEntryCount; ++i) {
            GameObject entryGameObject = templateEntry.gameObject;
            // Row 0 is the template itself, so the template is one of the live rows and gets
            // reparented like the clones.
            if (i > 0) {
                entryGameObject = (GameObject)Instantiate(templateEntry.gameObject);
                entryGameObject.name = templateEntry.name;
            }

            DropDownEntry entry = entries[i] = entryGameObject.GetComponent<DropDownEntry>();
            // Initialize and set proper position right off the bat

            entry.dropDownList = this;

            Vector3 pos = entryGameObject.transform.localPosition;
            // Rows stack downward by label height; with a 30-pixel label, row 3 sits 90 below the
            // template.
            entryGameObject.transform.localPosition = new Vector3(pos.x, pos.y - entry.label.height * i, pos.z);

            GameObjectTools.AddChild(draggablePanel.transform, entry.transform);
        }
        heightPerItem = templateEntry.label.height;

        // Hide when done to prevent draw calls
        gameObject.SetActive(false);
    }

    #region High level functions

    public void Init(List<string> options, int defaultIndex = 0, string defaultText = null) {
        this.options = options;
        currentIndex = defaultIndex;

        // The ?? reads options[defaultIndex] only when defaultText is null.
        displayLabel.text = defaultText ?? options[defaultIndex];
    }

    public void Toggle() {
        isOpen = !isOpen;

        gameObject.SetActive(isOpen);

        if (isOpen) {
            Load(currentIndex);
            Show(currentIndex);
        }
    }

    #endregion


    #region Rely on NGUI

    public void OnClickEntry(DropDownEntry entry) {
        displayLabel.text = entry.label.text;
        // Matches by text, so with duplicate options the first match is taken.
        currentIndex = options.FindIndex(n => n == entry.label.text);

        // The list is closed before onSelect runs, so the callback sees isOpen false.
        Toggle();

        if (onSelect != null) {
            onSelect(entry.label.text);
        }
    }

    #endregion

    #region Low level functions
    /// <summary>
    /// With 20 rows and 50 options, Load(45) clamps loadedMin to 35; options 35..49 fill rows 0..14
    /// and rows 15..19 are hidden.
    /// </summary>
    private void Load(int at) {
        // try to center it
        int curCenter = cachedEntryCount / 2;
        int maxMin = Mathf.Max(0, options.Count - curCenter);

        // Prepare entryGameObjects
        loadedMin = Mathf.Clamp(at - curCenter, 0, maxMin);
        loadedCount = Mathf.Min(cachedEntryCount, options.Count);
        int e = 0;
        for (; e < loadedCount && loadedMin + e < options.Count; ++e) {
            entries[e].gameObject.SetActive(true);
            entries[e].label.text = options[loadedMin + e];
        }
        // Hide unused entries
        for (; e < cachedEntryCount; ++e) {
            entries[e].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// at is clamped to [2, Count-3], then the panel scrolls so that option sits near the middle; a
    /// height of 150 with rows of 30 leaves 2 rows above it.
    /// </summary>
    private void Show(int at) {
        // Just in case at happens to be two close to either top or bottom
        at = Mathf.Min(Mathf.Max(at, 2), options.Count - 3);

        Vector3 diff = Vector3.up * ((-draggablePanel.transform.localPosition.y) +
                                     ((at - loadedMin - (int)(height / heightPerItem / 2f)) * heightPerItem));
        
        draggablePanel.MoveRelative(diff);
    }

    void Update() {
        int entryCenter = cachedEntryCount / 2;

        Transform panelTransform = draggablePanel.transform;

        Vector3 panelPos = panelTransform.localPosition;

        // The 0.1 second wait after a reload keeps the next frames from reloading again before the
        // panel settles.
        if (waitDuration > 0) {
            waitDuration -= Time.deltaTime;
        } else if (options.Count > cachedEntryCount) {
            // Follow currentIndex as much as possible
            // It works great. Although there'll be some discrepency when list did not initially loaded entirely
            if (panelPos.y < (loadedCount * heightPerItem) * 0.1f) {
                // currentIndex serves as the scroll anchor here and moves by half the pool on each
                // reload.
                int newMin = currentIndex - entryCenter;
                if (newMin >= 0) {
                    Load(newMin);
                    currentIndex = newMin;
                    draggablePanel.MoveRelative(Vector3.up * entryCenter * heightPerItem);

                    waitDuration = 0.1f;
                }
            }
            // With 20 rows of 30, a reload triggers when the top passes 540 or drops below 60.
            if (panelPos.y + height > (loadedCount * heightPerItem) * 0.9f) {
                int newMin = currentIndex + entryCenter;
                if (newMin <= options.Count) {
                    Load(newMin);
                    currentIndex = newMin;
                    draggablePanel.MoveRelative(Vector3.down * entryCenter * heightPerItem);
                    waitDuration = 0.1f;
                }
            }
        }
    }
    #endregion
}
