/*
 * Music gallery tab that lists musicTracksForGallery across pages of trackSlots. Awake fixes a
 * position and angle jitter for every slot of every page and picks one sketch page per page index
 * with Element(), so a page looks the same each time it is revisited. The bandcamp button shows
 * only on the last page. checkInput reports whether the pointer is over any slot's button or the
 * bandcamp button.
 */
using System;
using UnityEngine;

public class MenuTabMusic : BaseMenuTab {
	public MenuTabMusicSlot[] trackSlots;
	public GameObject[] sketchPages;
	public float slotPositionRandom = 10;
	[Angle]
	public float slotAngleRandom = Mathf.PI * 5 / 180;

	public SimpleScreenButton bandcamp;

	private GameObject[] sketchPageList;
	private GameObject activeSketchPage;
	private Vector2[] slotPositionOffsets;
	private float[] slotAngleOffsets;
	private Vector2[] slotInitialPositions;

	protected override void Awake() {
		int slotCount = trackSlots.Length;
		// For example, 7 tracks over 3 slots give ceil(2.33) = 3 pages.
		pageCount = Mathf.CeilToInt(MetaGame.table.musicTracksForGallery.Length / (float)slotCount);

		sketchPageList = new GameObject[pageCount];
		// Offsets are stored at page * slotCount + slot, which matches firstTrack + i in
		// setPagesActive.
		slotPositionOffsets = new Vector2[pageCount * slotCount];
		slotAngleOffsets = new float[pageCount * slotCount];
		for (int i = 0; i < pageCount; ++i) {
			sketchPageList[i] = sketchPages.Element();
			for (int j = 0; j < slotCount; ++j) {
				slotPositionOffsets[i * slotCount + j] = new Vector2(UnityEngine.Random.Range(-slotPositionRandom, slotPositionRandom), UnityEngine.Random.Range(-slotPositionRandom, slotPositionRandom));
				slotAngleOffsets[i * slotCount + j] = UnityEngine.Random.Range(-slotAngleRandom, slotAngleRandom);
			}
		}

		slotInitialPositions = new Vector2[slotCount];
		for (int i = 0; i < slotCount; ++i) {
			// Base positions are captured once, before any offset is applied, so jitter never
			// accumulates across page changes.
			slotInitialPositions[i] = trackSlots[i].transform.localPosition2d();
		}

		base.Awake();
	}

	protected override void setPagesActive(int _iPage, bool _active) {
		base.setPagesActive(_iPage, _active);

		var tracks = MetaGame.table.musicTracksForGallery;
		var trackStates = BtmGameProfile.current.musicTracks;
		
		int trackCount = tracks.Length;
		int firstTrack = _iPage * trackSlots.Length;
		for (int i = 0; i < trackSlots.Length; ++i) {
			var slot = trackSlots[i];
			if (firstTrack + i < trackCount) {
				slot.setup(tracks[firstTrack + i], trackStates[firstTrack + i]);
			}
			else {
				// Slots past the last track are hidden but still receive their offsets.
				slot.setup(null, MusicTrackState.Locked);
			}
			slot.transform.localPosition2d(slotInitialPositions[i] + slotPositionOffsets[firstTrack + i]);
			slot.transform.localAngle(slotAngleOffsets[firstTrack + i]);
		}

		var sketchPage = sketchPageList[_iPage];
		// The sketch background is swapped only when the new page uses a different object.
		if (sketchPage != activeSketchPage) {
			if (activeSketchPage) {
				activeSketchPage.SetActive(false);
			}
			activeSketchPage = sketchPage;
			activeSketchPage.SetActive(true);
		}

		bandcamp.gameObject.SetActive(_iPage == pageCount - 1);
	}

	/// <summary>
	/// Returns true when the pointer is over any shown button on this tab.
	/// </summary>
	public override bool checkInput() {		
		foreach (var slot in trackSlots) {
			if (slot.checkInput()) {
				return true;
			}
		}
		if (bandcamp.gameObject.activeSelf && bandcamp.button.isMouseOver) {
			return true;
		}
		return false;
	}
}
