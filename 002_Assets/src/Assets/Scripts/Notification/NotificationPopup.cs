/*
 * Base for timed notification popups. A subclass calls showPopup, which marks the popup visible,
 * starts a popupDuration countdown, and plays the popup animation and the show feedback. Update
 * then counts down and polls both buttons, hiding on timeout or on close. The full-page button
 * hides the popup and then calls the subclass's onClicked. Finishing a level or destroying the
 * popup also hides it.
 */
using UnityEngine;

public abstract class NotificationPopup : BaseMonoBehaviour
{
	public AnimationGroup popupAnim;
	public FaceblockPopupButtons popupButtons;
	public FeedbackOneshot FeedbackShow;
	public FeedbackOneshot FeedbackClick;
	public float popupDuration = 10;

	private bool _visible = false;
	private float timer;

	protected virtual void Awake()
	{
		// Reversed and instant, so the popup begins in its hidden pose.
		popupAnim.play(true, true);

		BtmMain.onLevelFinished += onLevelFinished;
	}

	protected virtual void OnDestroy()
	{
		visible = false;

		BtmMain.onLevelFinished -= onLevelFinished;
	}

	private void onLevelFinished(LevelInfo _levelInfo, BtmAlimentaryStack _inventory, BtmLevel _level)
	{
		hide();
	}

	public bool visible
	{
		get { return _visible; }
		private set
		{
			// Repeated sets are ignored, so MenuManager.popupCount changes once per real show or
			// hide, and the buttons are enabled only while shown.
			if(_visible == value)
			{
				return;
			}

			_visible = value;
			popupButtons.enabled = value;

			if (value)
			{
				MenuManager.popupCount++;
			}
			else
			{
				MenuManager.popupCount--;
			}
		}
	}

	protected abstract void onClicked();

	public void hide()
	{
		if(visible)
			hidePopup();
	}

	protected void Update()
	{
		if(visible)
			updatePopup();
	}

	protected void showPopup()
	{
		visible = true;
		timer = popupDuration;

		popupAnim.play();

		Manager.feedback.play(FeedbackShow);
	}

	protected void hidePopup()
	{
		visible = false;

		popupAnim.play(true);
	}

	private void updatePopup()
	{
		timer -= Time.deltaTime;
		if (timer < 0)
			hidePopup();

		if (popupButtons.buttonShowFullPage.isMouseOver)
			Manager.input.pausedThisFrame = true;

		if (popupButtons.buttonClosePopup.isClicked)
		{
			Manager.feedback.play(FeedbackClick);
			hidePopup();
		}
		else if (popupButtons.buttonShowFullPage.isClicked)
		{
			Manager.feedback.play(FeedbackClick);
			hidePopup();
			onClicked();
		}
	}
}
