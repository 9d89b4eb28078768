/*
 * Lists the game's chapters, the music tracklists and gallery tracks, and finds chapters by id, by
 * a level they contain, or by their position among keyed chapters. OnEnable gathers the cinematic
 * chapters in their Chapters order, and the intro, outro and credits properties read them by
 * position.
 */
using System;
using System.Linq;
using UnityEngine;

public class BtmLevelChapters : BaseScriptableObject 
{    
	[Serializable]
	public class MusicTrack
	{
		public string name;
		public AudioNodes track;
		
		public override string ToString()
		{
			return "{0} - {1}".format (name, track ? track.name : "(None)");
		}
	}	
	
	public MusicTracklist DefaultTracklist;
	public MusicTracklist LevelKeyTracklist;
    public MusicTracklist AmbiantTrackListMeca;
    public MusicTracklist AmbiantTrackListSlime;
    public MusicTracklist AmbiantTrackListWater;

	public BtmLevelChapter[] Chapters;
	public int[] mayaUnlocks;
	public MusicTrack[] musicTracksForGallery;

	// Updated at load
	[NonSerialized] public BtmLevelChapter[] cinematics;

    /// <summary>
    /// The count goes up only for keyed chapters before the match. For chapters [six-level game,
    /// five-level game, six-level game], the third one returns 1. The match is by reference, and -1
    /// means the chapter is not in the list.
    /// </summary>
    public int findChapterWithKeyIndex(BtmLevelChapter _chapter)
    {
        int i = 0;
        foreach(BtmLevelChapter ch in this.Chapters)
        {
            if(ReferenceEquals(_chapter, ch))
            {
                return i;
            }

            if(ch.isGameWithKey)
            {
                ++i;
            }
        }
        return -1;
    }

    public BtmLevelChapter findChapter(string _id)
	{
		// Returns the first chapter with that id, or null.
		return Array.Find(this.Chapters, t => t.id == _id);
	}

    public BtmLevelChapter findChapter(BtmLevel _containingLevel)
    {
        TextAsset file = _containingLevel.packageFile;
        // A level is matched by its package file asset, and the first chapter that lists it wins.
        return Array.Find(this.Chapters, c => c.Levels.Contains(file));
    }

    public int findChapterIndex(BtmLevel _containingLevel)
    {
        TextAsset file = _containingLevel.packageFile;
        return Array.FindIndex(this.Chapters, c => c.Levels.Contains(file));
    }
	
	public BtmLevelChapter introCinematic
	{
		get
		{
			// Cinematics keep their Chapters order: the first is the intro, the second the outro
			// and the third the credits. With fewer cinematics, reading these throws.
			return this.cinematics[0];
		}
	}
	
	public BtmLevelChapter outroCinematic
	{
		get
		{
			return this.cinematics[1];
		}
	}

    public BtmLevelChapter creditsCinematic
    {
        get
        {
            return this.cinematics[2];
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

		// The array is not serialized, so it is rebuilt each time the asset is enabled.
		this.cinematics = this.Chapters.FindAll(c => c.type == ChapterType.Cinematic);
    }
}
