// Screen size of a level; indexes BtmLevel.screenSizes (9x5, 11x7, 15x9).
public enum LevelScreenSize
{
	Small,
	Medium,
	Large,
}
