/*
 * Scrolls a long list with NGUI by recycling three fixed pages of item objects, each page holding
 * enough cells to cover the panel along the scroll axis. Awake builds the scroll view, grid and
 * pool. Init fills the pages through the populateItems callback, which fills the first entries of
 * the given list for items starting at an index and returns how many it filled. Update finds the
 * page under the panel centre. When the view passes the current page, the far page is refilled and
 * moved to the other end, and the panel is shifted one page so the content does not jump. A
 * totalNumberOfItems of 0 means there is no known end.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

[RequireComponent(typeof(UIPanel))]
public class InfiniteScroll : MonoBehaviour {

    private const int numberOfPages = 3;

    [SerializeField]
    private GameObject itemTemplate;
    [SerializeField]
    private UIGrid.Arrangement arrangement;
    [SerializeField]
    private Vector2 cellSize;
    [SerializeField]
    private UIProgressBar scrollBar;

    /// <summary>
    /// firstIndex is the item shown in the first slot of pages[0], and lastIndex is one past the
    /// last slot of the final page; both move by whole pages only.
    /// </summary>
    public int firstIndex { get; private set; }
    public int lastIndex { get; private set; }

    public Func<int/*index of item to load*/, int/*amount of items to load*/, List<GameObject>/*items ready to be sorted and activated*/, int/*number of items that were actually loaded*/> populateItems;

    [HideInInspector]
    public int totalNumberOfItems;

    private UIGrid grid;

    private UIScrollView scrollView;

    private UIPanel panel;

    private List<List<GameObject>> pages = new List<List<GameObject>>();

    private int itemsPerPage;

    /// <summary>
    /// An absolute page number compared against the page under the panel centre; Init sets it to 1,
    /// the middle of the three pages.
    /// </summary>
    private int currentPage = 1;

    private void Start() {
        itemTemplate.SetActive(false);
    }

    /// <summary>
    /// The grid must exist before CreateItem runs, because items are parented to it, and
    /// itemsPerPage must be known before the pool is built.
    /// </summary>
    private void Awake() {
        for (int i = 0; i < numberOfPages; ++i) {
            pages.Add(new List<GameObject>());
        }
        
        panel = GetComponent<UIPanel>();

        scrollView = gameObject.AddComponent<UIScrollView>();

        grid = NGUITools.AddChild<UIGrid>(gameObject);
        grid.sorting = UIGrid.Sorting.Alphabetic;
        grid.cellWidth = cellSize.x;
        grid.cellHeight = cellSize.y;
        grid.arrangement = arrangement;
        if (arrangement == UIGrid.Arrangement.Vertical) {
            scrollView.movement = UIScrollView.Movement.Vertical;
            // Example: panel height 400 and cell height 90 give ceil(4.44) = 5 items per page.
            itemsPerPage = Mathf.CeilToInt(panel.height / cellSize.y);
        } else {
            scrollView.movement = UIScrollView.Movement.Horizontal;
            itemsPerPage = Mathf.CeilToInt(panel.width / cellSize.x);
        }

        for (int pageIndex = 0; pageIndex < numberOfPages; ++pageIndex) {
            for (int i = 0; i < itemsPerPage; ++i) {
                GameObject item = CreateItem();
                pages[pageIndex].Add(item);
            }
        }
    }

    /// <summary>
    /// With 5 items per page, this requests items 0, 5 and 10 and sets lastIndex to 15. Slots past
    /// each returned count are hidden.
    /// </summary>
    public void Init() {
        firstIndex = 0;
        currentPage = 1;
        lastIndex = firstIndex + (itemsPerPage * numberOfPages);

        // Unlike Update, Init does not check the returned counts.
        for (int numPage = 0; numPage < numberOfPages && populateItems != null; ++numPage) {
            int result = populateItems(itemsPerPage * numPage, itemsPerPage, pages[numPage]);
            for (int index = 0; index < pages[numPage].Count; index++) {
                pages[numPage][index].SetActive(index < result);
            }
        }

        SortItems();

        if (scrollBar != null) {
            scrollBar.alpha = 0;
        }
    }

    /// <summary>
    /// pages is empty only before Awake has run.
    /// </summary>
    public void Clear() {
        if (pages.Count == 0) {
            return;
        }

        for (int pageIndex = 0; pageIndex < numberOfPages; ++pageIndex) {
            for (int i = 0; i < itemsPerPage; ++i) {
                GameObject item = pages[pageIndex][i];
                item.SetActive(false);
            }
        }

        SortItems();

        JumpToTop();
    }

    private void JumpToTop() {
        float adjustment = 0;
        if (arrangement == UIGrid.Arrangement.Vertical) {
            adjustment = panel.clipOffset.y;
        }
        AdjustScrollPosition(adjustment);
    }

    /// <summary>
    /// The clip offset and the panel position move by equal and opposite amounts, so the visible
    /// window stays put on screen while the children shift. Update uses this to cancel the one-page
    /// jump caused by reordering pages.
    /// </summary>
    private void AdjustScrollPosition(float adjustment) {
        var panelStartPosition = panel.clipOffset;
        var panelTransform = panel.transform.localPosition;

        if (arrangement == UIGrid.Arrangement.Vertical) {
            panelStartPosition.y -= adjustment;
            panelTransform.y += adjustment;
        } else {
            panelStartPosition.x += adjustment;
            panelTransform.x -= adjustment;
        }

        panel.clipOffset = panelStartPosition;
        panel.transform.localPosition = panelTransform;
    }

    /// <summary>
    /// Names are six-digit and zero-padded, so alphabetic grid sorting follows item order
    /// (firstIndex 10 gives Item000010, Item000011, and so on). The local lastIndex hides the
    /// property.
    /// </summary>
    private void SortItems() {
        int lastIndex = firstIndex;
        foreach (var page in pages) {
            foreach (var item in page) {
                item.name = string.Format("Item{0:000000}", lastIndex);
                ++lastIndex;
            }
        }
        grid.Reposition();
    }

    private void Update() {
        if (populateItems == null) {
            return;
        }

        float velocity = (arrangement == UIGrid.Arrangement.Vertical) ? scrollView.currentMomentum.y : scrollView.currentMomentum.x;

        float pageSize;
        int scrollTopIndex;

        // The absolute page number held in pages[0].
        int firstPage = firstIndex / itemsPerPage;
        if (arrangement == UIGrid.Arrangement.Vertical) {
            pageSize = cellSize.y * itemsPerPage;
            // Example: pageSize 450, panel height 400, clipOffset.y -700 gives floor(900 / 450) =
            // 2 pages past firstPage.
            scrollTopIndex = firstPage + Mathf.FloorToInt((panel.height / 2 - panel.clipOffset.y) / pageSize);
        } else {
            pageSize = cellSize.x * itemsPerPage;
            scrollTopIndex = firstPage + Mathf.FloorToInt((panel.width / 2 + panel.clipOffset.x) / pageSize);
        }

        // Example: 23 items at 5 per page gives lastPage 4.
        int lastPage = totalNumberOfItems > 0 ? (totalNumberOfItems - 1) / itemsPerPage : 0;
        bool allowLoadMore = totalNumberOfItems == 0;

        if (scrollTopIndex != currentPage && scrollTopIndex > 0) {
            if (scrollTopIndex < lastPage || allowLoadMore) {

                // Move pages to the end
                for (int i = 0; (allowLoadMore || lastIndex < totalNumberOfItems) && scrollTopIndex > currentPage && velocity > 0 && i < 50; ++i) {

                    List<GameObject> list = pages.First();
                    int result = populateItems(lastIndex, itemsPerPage, list);
                    // A valid result is between 1 and itemsPerPage.
                    if (result <= 0 || result > itemsPerPage) {
                        Debug.LogError("populateItems callback behaves incorrectly! returned: " + result);
                        continue;
                    }
                    for (int index = 0; index < list.Count; index++) {
                        bool toEnable = index < result;
                        list[index].gameObject.SetActive(toEnable);
                    }
                    // The same list is moved from the front to the end, so three pages remain.
                    pages.Add(list);
                    pages.RemoveAt(0);

                    firstIndex += itemsPerPage;
                    lastIndex += itemsPerPage;
                    SortItems();

                    AdjustScrollPosition(-pageSize);
                    ++currentPage;
                }

                // Move pages to the start
                for (int i = 0; firstIndex >= itemsPerPage && scrollTopIndex < currentPage && velocity < 0 && i < 50; ++i) {

                    List<GameObject> list = pages.Last();
                    int result = populateItems(firstIndex - itemsPerPage, itemsPerPage, list);
                    if (result != itemsPerPage) {
                        Debug.LogError("populateItems callback behaves incorrectly! returned: " + result + " expected: " + itemsPerPage);
                        continue;
                    }
                    for (int index = 0; index < list.Count; index++) {
                        list[index].gameObject.SetActive(true);
                    }
                    pages.Insert(0, list);
                    // After the insert there are four pages, and index numberOfPages is the old
                    // last page.
                    pages.RemoveAt(numberOfPages);

                    firstIndex -= itemsPerPage;
                    lastIndex -= itemsPerPage;
                    SortItems();

                    AdjustScrollPosition(pageSize);
                    --currentPage;
                }
            }
        }

        if (scrollBar != null) {
            // Example: 23 items, cell height 90 and panel height 400 give a maximum scroll of 2070
            // - 400 = 1670.
            float maximumScroll = (arrangement == UIGrid.Arrangement.Vertical) ? totalNumberOfItems * cellSize.y - panel.height : totalNumberOfItems * cellSize.x - panel.width;
            float scrollOffset = (arrangement == UIGrid.Arrangement.Vertical) ? firstIndex * cellSize.y - panel.clipOffset.y : firstIndex * cellSize.x + panel.clipOffset.x;
            scrollBar.alpha = 1;
            scrollBar.value = scrollOffset / maximumScroll;
        }
    }

    private GameObject CreateItem() {
        GameObject item = Instantiate(itemTemplate) as GameObject;
        GameObjectTools.AddChild(grid.transform, item.transform);

        // UIDragScrollView lets a drag that starts on an item scroll the view.
        var dragScrollView = item.GetComponent<UIDragScrollView>() ?? item.AddComponent<UIDragScrollView>();
        dragScrollView.scrollView = scrollView;

        item.SetActive(false);
        return item;
    }
}
