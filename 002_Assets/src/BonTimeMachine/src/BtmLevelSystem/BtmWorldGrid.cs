using UnityEngine;

/*********************************************************************************/
/// <summary>
/// 
/// class BtmWorldGrid
/// 
/// Split the level world in as much as necessary grids.
/// One grid has enough memory capacity to manager a bunch of blocks in the X and Y
/// dimensions.
/// 
/// </summary>
public class BtmWorldGrid
{
	/// <summary>
	/// Has no fields or behaviour, so an instance carries no data.
	/// </summary>
	public BtmWorldGrid()
	{
	}

} // END of BtmWorldGrid
