// Why a level is loaded: story play, community play, or the editor.
public enum LevelContext
{
	None,
	EditorCreate,
	EditorValidateForPublishing,
	CommunityPlay,
}
