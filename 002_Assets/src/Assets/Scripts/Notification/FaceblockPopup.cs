using UnityEngine;

public class FaceblockPopup : NotificationPopup
{
	public static bool forceFaceblockNotifications = false; // when enabled popup will trigger no matter the block status

	public Transform popupBlockPivot;

	private BtmBlockPalette.PaletteSlot blockType;

	protected override void Awake()
	{
		base.Awake();

		// These are static events; OnDestroy must remove both handlers, or a destroyed popup would
		// still be called.
		BtmMain.onCollectBlock += onCollectBlock;
		BtmBlockTrigger.onPlayerTrigger += onPlayerTrigger;		
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		BtmMain.onCollectBlock -= onCollectBlock;
		BtmBlockTrigger.onPlayerTrigger -= onPlayerTrigger;		
	}

	private void onCollectBlock(ActorBase _block)
	{
		BtmBlockPalette.PaletteSlot blockType = (BtmBlockPalette.PaletteSlot)_block.ID;
		// Glass arrives as the Sand slot with a glass material, so it is remapped to its own Glass
		// faceblock.
		if (blockType == BtmBlockPalette.PaletteSlot.Sand && _block.Material == eMaterial.Glass)
		{
			blockType = BtmBlockPalette.PaletteSlot.Glass;
		}
		showPopupIfNecessary(blockType);
	}

	private void onPlayerTrigger(TriggerEventType _eventType, Psychobot _player)
	{
		// Discovery triggers only count in GamePackage levels; a missing player or level still
		// lets the event through.
		if(_player != null && _player.Level != null && _player.Level.Type != BtmLevel.LevelType.GamePackage)
		{
			return;
		}

		switch (_eventType)
		{
		case TriggerEventType.DiscoverFence:
			showPopupIfNecessary(BtmBlockPalette.PaletteSlot.Fence);
			break;
		case TriggerEventType.DiscoverObsidian:
			showPopupIfNecessary(BtmBlockPalette.PaletteSlot.Obsidian);
			break;
		case TriggerEventType.DiscoverPeter:
			showPopupIfNecessary(BtmBlockPalette.PaletteSlot.ManualBreak);
			break;
		case TriggerEventType.DiscoverCloud:
			showPopupIfNecessary(BtmBlockPalette.PaletteSlot.Cloud);
			break;
		}
	}

	private void showPopupIfNecessary(BtmBlockPalette.PaletteSlot _blockType)
	{
		// all memory blocks are represented by the same block in faceblock, so we remap it
		switch (_blockType)
		{
		case BtmBlockPalette.PaletteSlot.Memory2:
		case BtmBlockPalette.PaletteSlot.Memory3:
			_blockType = BtmBlockPalette.PaletteSlot.Memory1;
			break;
		}

		// Only a still-locked faceblock shows the popup, so each block type pops up once unless
		// forced.
		if ( ! forceFaceblockNotifications && BtmGameProfile.current.faceblocks[_blockType] != FaceblockState.Locked)
			return;

		// Block types hidden from the faceblock never pop up and stay locked, since this returns
		// before markAsUnlocked.
		if ( ! BtmMain.Instance.GameplayTable.m_defaultBlockPalette[_blockType].showInFaceblock)
			return;

		// Kept for the click handler, which opens the gallery on this block.
		blockType = _blockType;
		Debug.Log("collect new block type: " + blockType);

		// the fact that we show the popup means that we unlocked the faceblock
		markAsUnlocked();

		// add a block
		popupBlockPivot.destroyChildren();
		BtmFactory.CreateDummyActor((int)blockType, popupBlockPivot);

		showPopup();
	}

	private void markAsUnlocked()
	{
		if (BtmGameProfile.current != null)
			BtmGameProfile.current.faceblocks[blockType] = FaceblockState.Unlocked;
	}

	private void markAsViewed()
	{
		if (BtmGameProfile.current != null)
			BtmGameProfile.current.faceblocks[blockType] = FaceblockState.Viewed;
	}

	protected override void onClicked()
	{
		// the user has seen the full page, so we no longer mark that faceblock as "new"
		markAsViewed();

		BtmMain.Instance.loadIngameMenu(GalleryTab.Block, blockType);
	}
}
