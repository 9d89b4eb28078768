/*
 * BaseMenuTab is one tab of a MenuScreenGallery. Its pages cycle with the page-left and page-right
 * actions, wrapping at both ends, and every page change reports the page number to the screen.
 * onScreenAwake must run before the tab is enabled, since OnEnable and page changes use screen.
 * Pages are activated only once a profile exists: in Awake if BtmGameProfile.current is set,
 * otherwise from onProfileLoaded. MenuTab maps each page index to one or two GameObjects,
 * depending on mode.
 */
using UnityEngine;

public abstract class BaseMenuTab : BaseMonoBehaviour {
	public MenuSprite iconNew;

	protected MenuScreenGallery screen;
	protected int currentPage;

	public bool iconNewVisible {
		get {
			return iconNew.gameObject.activeSelf;
		}
		protected set {
			iconNew.gameObject.SetActive(value);
		}
	}

	/// <summary>
	/// Sets screen and subscribes to profile loads; onScreenDestroy or OnDestroy removes the
	/// handler.
	/// </summary>
	public void onScreenAwake(MenuScreenGallery _screen) {
		screen = _screen;
		BtmGameProfile.onProfileLoaded += onProfileLoaded;
		initIconNew();
	}
	public void onScreenDestroy() {
		BtmGameProfile.onProfileLoaded -= onProfileLoaded;
	}

	public bool focused {
		get { return gameObject.activeSelf; }
		set { gameObject.SetActive(value); }
	}
	public bool focusedInHierarchy {
		// A tab with no screen counts as focused whenever its GameObject is active.
		get { return focused && (!screen || screen.focused); }
	}

	public int pageCount {
		get; protected set;
	}

	private bool isAwake;

	protected virtual void Awake() {
		isAwake = true;
		if (BtmGameProfile.current != null) {
			setPagesActive(currentPage, true);
		}
	}
	protected void OnDestroy() {
		BtmGameProfile.onProfileLoaded -= onProfileLoaded;
	}

	/// <summary>
	/// Before Awake, only the icon is refreshed; Awake activates the current page itself.
	/// </summary>
	protected virtual void onProfileLoaded() {
		if (isAwake) {
			setPagesActive(currentPage, true);
		}
		initIconNew();
	}

	protected void OnEnable() {
		screen.setPageNumbers(currentPage, pageCount);
	}

	public virtual void initIconNew() {
		iconNewVisible = false;
	}

	protected void Update() 
	{
		if (!focusedInHierarchy) return;
		// With no pages, input is ignored.
		if (pageCount == 0) return;
		
		if (Manager.action.pageLeft.isJustUp) {
			goToPrevPage();
		}
		else if (Manager.action.pageRight.isJustUp) {
			goToNextPage();
		}
	}

	public virtual bool checkInput() {
		return false;
	}

	/// <summary>
	/// Wraps around, so with 3 pages, going back from page 0 lands on page 2.
	/// </summary>
	public void goToPrevPage() {
		if (currentPage == 0) {
			goToPage(pageCount - 1);
		}
		else {
			goToPage(currentPage - 1);
		}
	}
	public void goToNextPage() {
		if (currentPage == pageCount - 1) {
			goToPage(0);
		}
		else {
			goToPage(currentPage + 1);
		}
	}
	private void goToPage(int _newPage) {
		// With 0 or 1 pages, the current page stays put; only the numbers are reported, with -1 as
		// the current page, and no feedback plays.
		if (pageCount <= 1) {
			screen.setPageNumbers(-1, pageCount);
			return;
		}
		
		// The old page is deactivated before currentPage changes, because setPagesActive locates
		// objects from the index it is given.
		setPagesActive(currentPage, false);
		currentPage = _newPage;
		setPagesActive(currentPage, true);
		
		Manager.feedback.play(screen.changePageFeedback);
	}

	protected virtual void setPagesActive(int _iPage, bool _active) {
		screen.setPageNumbers(_iPage, pageCount);
	}
}

public class MenuTab : BaseMenuTab {
	public enum Mode {
		OnePage,
		TwoPage,
	}

	public GameObject[] pages;
	public Mode mode;

	private bool isTwoPage {
		get { return mode == Mode.TwoPage; }
	}

	protected override void Awake() {
		// In two-page mode, 5 objects give ceil(2.5) = 3 page indices, and the last one shows a
		// single object.
		pageCount = isTwoPage ? Mathf.CeilToInt(pages.Length * 0.5f) : pages.Length;
		foreach (var page in pages) {
			// Every page object starts inactive so that only the one base.Awake activates is
			// shown.
			page.SetActive(false);
		}
		base.Awake();
	}

	protected override void setPagesActive(int _iPage, bool _active) {
		base.setPagesActive(_iPage, _active);
		if (pages.Length == 0) return;
		
		if (isTwoPage) {
			// Both halves are bounds-checked, since an odd object count leaves the last index
			// half-filled.
			if (_iPage * 2 < pages.Length) {
				setPageActive(_iPage * 2, _active);
			}
			if (_iPage * 2 + 1 < pages.Length) {
				setPageActive(_iPage * 2 + 1, _active);
			}
		}
		else if (_iPage < pages.Length) {
			setPageActive(_iPage, _active);
		}
	}

	private void setPageActive(int _iPage, bool _active) {
		pages[_iPage].SetActive(_active);
		if (_active) {
			onActivatePage(_iPage);
		}
	}

	/// <summary>
	/// Hook for subclasses; it is called only when an object becomes active, with the object's
	/// index in pages.
	/// </summary>
	protected virtual void onActivatePage(int _iPage) {
	}
}
