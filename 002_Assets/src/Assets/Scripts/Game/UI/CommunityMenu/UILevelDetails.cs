/*
 * Level details panel: hint and details roots, a preview texture whose background padding defaults
 * to 8, loading and no-preview objects, title, description and a button set.
 */
using UnityEngine;

public class UILevelDetails : BaseMonoBehaviour {

    public GameObject hint;
    public GameObject detailsRoot;
    public UITexture uiPreview;
    public UISprite uiPreviewBackground;
    public int uiPreviewBackgroundPadding = 8;
    public GameObject uiPreviewLoading;
    public GameObject uiPreviewNone;
    public UILabel uiTitle;
    public UILabel uiDescription;

    public UILevelDetailsButtons buttons;
}
