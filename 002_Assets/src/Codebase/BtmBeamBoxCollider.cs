/*
 * Stores per-mask collider and light tweaks in a ScriptableObject and copies them between the
 * asset and scene objects. A fixed static table maps ten mask values to slots 0 to 9 of items, and
 * OnEnable sizes items to match that table. Tweak methods read a slot into a collider or
 * transform, and Write methods copy the current values back into the slot. An unknown mask only
 * logs an error.
 */
using UnityEngine;

[System.Serializable]
class BtmBeamBoxCollideDatabaseItem
{
	public Vector2 Center;
	public Vector2 Size;
	public Vector2 LightOffset;
	public float LightAngle;
}

public class BtmBeamBoxCollideDatabase : BaseScriptableObject
{
	[SerializeField]
	private BtmBeamBoxCollideDatabaseItem[] items;

	private static System.Collections.Generic.Dictionary<int, int> MaskEntryID;

	static BtmBeamBoxCollideDatabase()
	{
		// The keys are the six values with two of the low four bits set, then the four single-bit
		// values; the slots follow that order.
		MaskEntryID = new System.Collections.Generic.Dictionary<int, int>
		{
			{ 3, 0 },
			{ 5, 1 },
			{ 6, 2 },
			{ 9, 3 },
			{ 10, 4 },
			{ 12, 5 },
			{ 1, 6 },
			{ 2, 7 },
			{ 4, 8 },
			{ 8, 9 },
		};
	}

	protected override void OnEnable()
	{
		// Array.Resize keeps existing entries and creates the array when it is null.
		if (items == null || items.Length != MaskEntryID.Count)
			System.Array.Resize(ref items, MaskEntryID.Count);
	}

	public void TweakBeamCollider(int _mask, ref BtmBeamBoxCollider _collider)
	{
		int entryId;
		if (MaskEntryID.TryGetValue(_mask, out entryId))
		{
			var item = items[entryId];
			_collider.Size = item.Size;
			_collider.Center = item.Center;
		}
		else
			Debug.LogError("Mask doesn't exists: " + _mask, _collider.gameObject);
	}

	public void WriteBeamColliderTweak(int _mask, BtmBeamBoxCollider _collider)
	{
		int entryId;
		if (MaskEntryID.TryGetValue(_mask, out entryId))
		{
			var item = items[entryId];
			item.Size = _collider.Size;
			item.Center = _collider.Center;
		}
		else
			Debug.LogError("Mask doesn't exists: " + _mask, _collider.gameObject);
	}

	public void TweakLightOffsetsAngle(int _mask, Transform _tr)
	{
		int entryId;
		if (MaskEntryID.TryGetValue(_mask, out entryId))
		{
			var item = items[entryId];
			// Only x and y of the local position and z of the local rotation change; the z
			// position and the other angles keep their values.
			var p = _tr.localPosition;
			p.x = item.LightOffset.x;
			p.y = item.LightOffset.y;
			_tr.localPosition = p;
			var e = _tr.localEulerAngles;
			e.z = item.LightAngle;
			_tr.localEulerAngles = e;
		}
		else
			Debug.LogError("Mask doesn't exists: " + _mask, _tr.gameObject);
	}

	public void WriteLightOffsetsAngle(int _mask, Transform _tr)
	{
		int entryId;
		if (MaskEntryID.TryGetValue(_mask, out entryId))
		{
			var item = items[entryId];
			item.LightOffset.x = _tr.localPosition.x;
			item.LightOffset.y = _tr.localPosition.y;
			item.LightAngle = _tr.localEulerAngles.z;
		}
		else
			Debug.LogError("Mask doesn't exists: " + _mask, _tr.gameObject);
	}
}

public class BtmBeamBoxCollider : BtmBoxCollider
{
	protected override void OnDrawGizmosSelected()
	{
		_drawGizmo(Color.green);
	}
}
