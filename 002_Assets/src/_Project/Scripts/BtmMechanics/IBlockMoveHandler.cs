// An actor that takes over the moves of blocks in its area (fans, magnets, canons, collectors...).
public interface IBlockMoveHandler
{
	void UpdateHandleBlockMoveArea();
	bool CanTriggerMaterialChange(BtmBlockBase _block);
	bool CanHandleBlockMove(BtmBlockBase _block, MoveInfo _moveInfo, out int _dirx, out int _diry);
	void HandleBlockMove(BtmBlockBase _block, int _dirx, int _diry);
}
