/*
 * Tracks which of the Collection and Sell tabs is active and keeps both tab sprites and label
 * colours in sync with it. Tapping an inactive tab changes the UI state through UIManager, records
 * the tab and redraws. Hiding the tab layer resets the active tab to Collection.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollectionTabsController : Singleton<CollectionTabsController>
{

    public GameObject collectionTabsLayer;

    public Image collectionTabImage;
    public Image sellTabImage;

    public Sprite collectionTabActiveImage;
    public Sprite collectionTabInactiveImage;

    public Sprite sellTabActiveImage;
    public Sprite sellTabInactiveImage;

    /// <summary>
    /// Before any tap this holds the enum's default value, which is what Start's first redraw
    /// reflects.
    /// </summary>
    private CollectionsTab activeTab;
    public Text collectionTabLabel;
    public Text sellTabLabel;

    void Start()
    {
        ReloadImages();
    }

    public void CollectionTapped()
    {
        // Tapping the tab that is already active returns early, so the UI state change is not
        // repeated.
        if(activeTab == CollectionsTab.Collection) {
            return;
        }
        Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Collection, false, false, null);
        activeTab = CollectionsTab.Collection;
        ReloadImages();
    }

    public void SellTapped()
    {
        if(activeTab == CollectionsTab.Sell) {
            return;
        }
        Singleton<UIManager>.Instance.ChangeUIState(UIStateType.Sell, true, false, null);
        activeTab = CollectionsTab.Sell;
        ReloadImages();
    }

    public void ReloadImages()
    {
        // Each tab independently takes its active sprite and green label when it matches
        // activeTab, and otherwise its inactive sprite and dark grey label.
        collectionTabImage.sprite = activeTab == CollectionsTab.Collection ? collectionTabActiveImage : collectionTabInactiveImage;
        sellTabImage.sprite = activeTab == CollectionsTab.Sell ? sellTabActiveImage : sellTabInactiveImage;
        collectionTabLabel.color = activeTab == CollectionsTab.Collection
            ? StyleSheet.Instance.EnabledSubGreenColor()
            : StyleSheet.Instance.DisabledDarkGreyColor();
        sellTabLabel.color = activeTab == CollectionsTab.Sell
            ? StyleSheet.Instance.EnabledSubGreenColor()
            : StyleSheet.Instance.DisabledDarkGreyColor();
    }

    public void ResetMarker() {
        activeTab = CollectionsTab.Collection;
        ReloadImages();
    }

    public void ShowCollectionOptionsTab(bool show)
    {
        collectionTabsLayer.SetActive(show);
        if (show)
        {
            
        } else {
            // The layer is hidden here, and the marker resets so the next showing starts on
            // Collection.
            ResetMarker();
        }
    }

}
