/*
 * Picks a level's background music and a separate ambient loop, then plays each through
 * Manager.audio while keeping one handle per kind. PlayTracklist picks a tracklist from the
 * gameplay table's default chapters and a loop by play mode. PlayAmbiantTracklist picks by the
 * level's ground skin and sub-skin. Both hand the node to PlayTrack or PlayAmbiantTrack, which
 * stop their own previous sound first. Both tracklist methods log an error and do nothing unless
 * BtmMain.Instance exists.
 */
using System;
using UnityEngine;
using Action = System.Action;

public class AudioBackgroundMusicPlayer : MonoBehaviour {

	protected float timeFade;
	protected float timeFadeElapsed;
	
	protected AudioSource[] audioSources = new AudioSource[2];
	
	protected int fadingTo = -1;
	protected int fadingFrom = -1;
	
	protected int playing = -1;
	
	
	/// <summary>
	/// Turns the component off on wake, so Unity sends it no per-frame callbacks and all playback
	/// comes from outside calls.
	/// </summary>
	void Awake() {
		enabled = false;
	}
	
	private AudioManager.AudioNodesHandler lastPlayingTrackH;
	private AudioManager.AudioNodesHandler lastPlayingAmbiantTrackH;

	/// <summary>
	/// Later choices override earlier ones: first the default tracklist, then the chapter's own
	/// tracklist, then the level-key tracklist when a chapter was found and the level info marks a
	/// bonus level.
	/// </summary>
	public void PlayTracklist(BtmLevel _level)
	{
		if ( BtmMain.Instance == null ) { Debug.LogError("Should run the game to play tracklists");return;}
		var gameplay = BtmMain.Instance.GameplayTable;
		var chapters = gameplay.m_defaultChapters;
		var track = chapters.DefaultTracklist;
		if (track == null) {
			Debug.LogError ("Provide a default tracklist in the chapter table! Or else you will have no background music.");
			return;
		}
		
		var chapter = chapters.findChapter( _level );

		if ( chapter != null && chapter.Tracklist != null )
			track = chapter.Tracklist;
		
		var level = BtmMain.Instance.getLevelInfo();
		if ( chapter != null && level != null && level.isBonusLevel)
			track = chapters.LevelKeyTracklist;
		
		// This is a reference comparison, so a chapter whose tracklist is the default object also
		// plays a gallery track. Example: with 5 gallery tracks, an ID of 7 clamps to index 4 and
		// an ID of -2 clamps to 0.
		if ( track == chapters.DefaultTracklist ) {
			int customBg = Mathf.Clamp(_level.CustomBackgroundMusicID, 0 , MetaGame.table.musicTracksForGallery.Length-1);
			PlayTrack( MetaGame.table.musicTracksForGallery[customBg].track, false);
			
		}
		else
			switch (track.playMode) {
				case MusicTracklist.PlayMode.SequentialLinkedToLevel:
				{
					int levelIndex = -1 ;
					if ( level != null )
						levelIndex = level.levelIndex;
					
					if (levelIndex < 0)
						PlayTrack(track.GetNextAudioLoop(), false);
					else
						PlayTrack(track.GetAudioLoop(levelIndex), false);
				}
					break;
				case MusicTracklist.PlayMode.SequentialLinkedToLevelKey:
				{
					int chapterIndex = -1;
					if ( chapters != null && chapter != null )
						chapterIndex = chapters.findChapterWithKeyIndex( chapter );
					
					// A negative index means no chapter with a key index was found, so the list
					// simply advances to its next loop.
					if (chapterIndex < 0)
						PlayTrack(track.GetNextAudioLoop(), false);
					else
						PlayTrack(track.GetAudioLoop(chapterIndex), false);
				}
					break;
				default:
					PlayTrack(track.GetNextAudioLoop(), false);
					break;
			}
	}

	/// <summary>
	/// Unless forced, a node that is already playing keeps running and is not restarted. Otherwise
	/// the current music handle is stopped before the new one starts.
	/// </summary>
	public void PlayTrack(AudioNodesBase _track, bool _stopIfAlreadyPlaying = false) {
		if (!_stopIfAlreadyPlaying  &&  IsTrackPlaying(_track))
			return;
		
		StopTrack();
		lastPlayingTrackH = Manager.audio.play(null, _track, false, null);
		DebugExt.AssertError (lastPlayingTrackH != null, "Music tracks need to have at least a looping node");
		
		// The track is unlocked in the profile only when a level is loaded in Play mode.
		if ( BtmMain.Instance && BtmMain.Instance.Level != null && BtmMain.Instance.Level.Mode == BtmLevel.LevelMode.Play)
			BtmGameProfile.current.unlockTrack( _track );
	}
	
	public void PlayAmbiantTracklist(BtmLevel _level)
	{
		if ( BtmMain.Instance == null ) { Debug.LogError("Should run the game to play tracklists");return;}
		var gameplay = BtmMain.Instance.GameplayTable;
		var chapters = gameplay.m_defaultChapters;
		MusicTracklist track = null;

		// VoidMecanic splits by sub-skin: 0 gives Meca and 1 or 2 give Slime. Any other sub-skin
		// or ground skin leaves track null, and the method returns without touching the current
		// ambient sound.
		switch ( _level.GroundSkin ) {
			case BtmBlockPalette.PaletteSlot.VoidMecanic: 
				switch ( _level.SubSkinID ) {
					case 0: track = chapters.AmbiantTrackListMeca; break;
					case 1: track = chapters.AmbiantTrackListSlime; break;
					case 2: track = chapters.AmbiantTrackListSlime; break;
				}
				break;
			case BtmBlockPalette.PaletteSlot.VoidSlime: track = chapters.AmbiantTrackListSlime; break;
			case BtmBlockPalette.PaletteSlot.VoidWater: track = chapters.AmbiantTrackListWater; break;
		}
		
		if ( track == null ) return;

		var chapterIndex = chapters.findChapterIndex( _level );
		var levelInfo = BtmMain.Instance.getLevelInfo();
		AudioNodes ambiant = null;
		// The tracklist remembers the chapter and level it last served. A call for chapter 2,
		// level 3 stores 2/3 and advances; a later call for 2/3 replays the last loop instead.
		if ( chapterIndex > -1 && levelInfo != null ) {
			// synchro between each ambiant track and BGM on a level
			if ( track.UserDataChapterId != chapterIndex || track.UserDataLevelId != levelInfo.levelIndex ) {
				track.UserDataChapterId = chapterIndex;
				track.UserDataLevelId = levelInfo.levelIndex;
				ambiant = (AudioNodes)track.GetNextAudioLoop();
			} else 
				ambiant = (AudioNodes)track.GetLastAudioLoop();
		} else
			ambiant = (AudioNodes)track.GetNextAudioLoop();
		
		if ( ambiant != null ) {
			ambiant.type = AudioNodes.Type.Sfx;
			PlayAmbiantTrack( ambiant, false);
		}
	}
	
	public void PlayAmbiantTrack(AudioNodesBase _track, bool _stopIfAlreadyPlaying) {
		if (!_stopIfAlreadyPlaying  &&  IsTrackPlaying(_track))
			return;
		
		StopAmbiantTrack();
		lastPlayingAmbiantTrackH = Manager.audio.play(null, _track, false, null);
		DebugExt.AssertError (lastPlayingAmbiantTrackH != null, "Ambiant Music tracks need to have at least a looping node");
	}
	
	public void StopAmbiantTrack() {
		if (lastPlayingAmbiantTrackH != null) {
			Manager.audio.stop (ref lastPlayingAmbiantTrackH);
		}
	}

	/// <summary>
	/// Asks the audio manager about the node itself, not about the handles stored here.
	/// </summary>
	public bool IsTrackPlaying(AudioNodesBase _node) {
		return Manager.audio.isPlaying(_node);
	}
	
	public void StopTrack() {
		if (lastPlayingTrackH != null) {
			Manager.audio.stop (ref lastPlayingTrackH);
		}
	}


}
