// Tabs of the gallery screen, in the order of MenuScreenGallery's tab array.
public enum GalleryTab
{
	Block,
	Maya,
	Robot,
	Music,
	Achievement,
	Options,
	Help,
}
