/// <summary>
/// Workshop file whose setUserVote method has an empty body.
/// </summary>
public class WorkshopFile {
	public void setUserVote(bool _voteUp) {
	}
}
