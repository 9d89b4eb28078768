/// <summary>
/// Holds rewind snapshots for one IArchivable target in a fixed-capacity circular list. save
/// captures the target's state into a pending slot, and saveKeyFrame appends that pending snapshot,
/// so save has to run first or null is appended. load and loadKeyFrame both restore from the same
/// list by index. A separate retry snapshot is kept outside the list.
/// </summary>
public class Archive {
	//===============================================================================
	// Members
	//-------------------------------------------------------------------------------
	public IArchivable target;

	//===============================================================================
	// Methods
	//-------------------------------------------------------------------------------
	public Archive(int _capacity) {
		this.frames = new CircularList<object>(_capacity);
	}

	public void save() {
		this.lastSavedFrame = this.target.Save();
	}

	public void saveKeyFrame() {
		this.frames.add(lastSavedFrame);
	}

	public void load(int _frame) {
		this.target.Load(this.frames[_frame]);
	}

	public void loadKeyFrame(int _keyFrame) {
		this.target.Load(this.frames[_keyFrame]);
	}

	public void truncate(int _frame) {
		this.frames.truncate(_frame);
	}

	public void saveRetry() {
		this.frameRetry = this.target.Save();
	}

	public void loadRetry() {
		this.target.Load(this.frameRetry);
	}

	//===============================================================================
	// Data
	//-------------------------------------------------------------------------------
	private CircularList<object> frames;
	private object lastSavedFrame;
	private object frameRetry;
}
