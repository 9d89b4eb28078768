/*
 * Keeps one player's progress: the per-chapter saves, faceblock states, and the gallery states for
 * pictures and music tracks. It is written to and read from JSON through toJson/fromJson and the
 * implicit JsonValue conversions. After loading, synchronize must run against the chapter table.
 * It rebuilds the chapter array, the robot and letter index maps and the gallery array sizes, and
 * the derived counts and lookups depend on all of these. During play, onLevelStarted and
 * onLevelFinished update the level saves. The totals summed over chapters then feed checkUnlock
 * and the gallery unlocks. The static current property holds the active profile and raises
 * onProfileLoaded whenever it changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boomlagoon.Json;
using UnityEngine;

[Serializable]
[JsonFactory(serializeProperties=false)]
public class BtmGameProfile {
  private static BtmGameProfile s_current;
  public static BtmGameProfile current {
    get { return s_current; }
    // The callback fires only when the reference actually changes, so assigning the profile that
    // is already current raises nothing. Assigning null to a non-null current does fire it.
    set { if ( s_current != value ) { s_current = value; if ( onProfileLoaded != null ) { onProfileLoaded(); } } }
  }
  public static Action onProfileLoaded;
  /// <summary>
  /// onLevelStarted overwrites this with an index into chapters, not with a chapter id.
  /// </summary>
  public  int                                   lastChapterPlayed = 1;
  public  int                                   lastLevelPlayed;
  public  bool                                  introViewed;
  public  ChapterSave[]                         chapters;
  public  FaceblockDictionary                   faceblocks;
  public  PictureState[]                        mayaPictures;
  public  PictureState[]                        robotPictures;
  public  MusicTrackState[]                     musicTracks;

  /// <summary>
  /// Built by synchronizeRobotChapters and never serialized, so it is empty until synchronize runs
  /// after each load.
  /// </summary>
  private readonly List< ChapterSave >          robotChapters = new List< ChapterSave >();
  /// <summary>
  /// Maps a timeline chapter index to a position in robotChapters, or to -1 when that chapter has
  /// no robot entry.
  /// </summary>
  private Int32[]                               robotChapterIndices;

  private readonly List< ChapterSave >          letterChapters = new List< ChapterSave >();
  private Int32[]                               letterChapterIndices;

  /// <summary>
  /// Integers are cast to Double to select the numeric JsonValue constructor. Arrays that are null
  /// or empty are left out entirely, and fromJson then leaves those fields untouched.
  /// </summary>
  public JsonObject toJson() {
    var j = new JsonObject();
    if ( !System.ArrayExtensions.IsNullOrEmpty( chapters ) ) { var a = new JsonArray(); for ( int i = 0; i < chapters.Length;     ++i )    { a.Add( new JsonValue( chapters[ i ] ) ); } j.Add( "chapters"     , a ); }
    j.Add    ( "lastChapterPlayed" , new JsonValue( (Double)lastChapterPlayed ) );
    j.Add    ( "lastLevelPlayed"                      , new JsonValue( (Double)lastLevelPlayed ) );
    j.Add    ( "introViewed"       , new JsonValue( introViewed ) );
    j.Add    ( "faceblocks"        , new JsonValue( faceblocks ) );
    if ( !System.ArrayExtensions.IsNullOrEmpty( mayaPictures ) ) { var a = new JsonArray(); for ( int i = 0; i < mayaPictures.Length;   ++i )    { a.Add( new JsonValue( (Enum)mayaPictures[ i ] ) ); } j.Add( "mayaPictures"   , a ); }
    if ( !System.ArrayExtensions.IsNullOrEmpty( robotPictures ) ) { var a = new JsonArray(); for ( int i = 0; i < robotPictures.Length;  ++i )    { a.Add( new JsonValue( (Enum)robotPictures[ i ] ) ); } j.Add( "robotPictures"  , a ); }
    if ( !System.ArrayExtensions.IsNullOrEmpty( musicTracks ) ) { var a = new JsonArray(); for ( int i = 0; i < musicTracks.Length;   ++i )    { a.Add( new JsonValue( (Enum)musicTracks[ i ] ) ); } j.Add( "musicTracks"   , a ); }
    return j;
  }
  /// <summary>
  /// A missing key keeps the field's current value. A present array replaces the old one wholesale.
  /// Enum entries are read as Int32 and then cast back to their enum type.
  /// </summary>
  public void fromJson( JsonObject _json ) {
    JsonValue v;
    if ( _json.TryGetValue( "chapters"        , out v ) ) { var a = v.Array; var l = a.Length; chapters      = new ChapterSave[l]; for ( int i = 0; i < l; ++i ) { chapters[ i ]      = (ChapterSave)a[ i ]; } }
    if ( _json.TryGetValue( "lastChapterPlayed", out v ) ) { lastChapterPlayed                                       = (Int32)v; }
    if ( _json.TryGetValue( "lastLevelPlayed"                      , out v ) ) { lastLevelPlayed                               = (Int32)v; }
    if ( _json.TryGetValue( "introViewed"      , out v ) ) { introViewed                                       = (Boolean)v; }
    if ( _json.TryGetValue( "faceblocks"       , out v ) ) { faceblocks                                        = (FaceblockDictionary)v; }
    if ( _json.TryGetValue( "mayaPictures"     , out v ) ) { var a = v.Array; var l = a.Length; mayaPictures  = new PictureState[l]; for ( int i = 0; i < l; ++i ) { mayaPictures[ i ]  = (PictureState)(Int32)a[ i ]; } }
    if ( _json.TryGetValue( "robotPictures"    , out v ) ) { var a = v.Array; var l = a.Length; robotPictures = new PictureState[l]; for ( int i = 0; i < l; ++i ) { robotPictures[ i ] = (PictureState)(Int32)a[ i ]; } }
    if ( _json.TryGetValue( "musicTracks"      , out v ) ) { var a = v.Array; var l = a.Length; musicTracks   = new MusicTrackState[l]; for ( int i = 0; i < l; ++i ) { musicTracks[ i ]   = (MusicTrackState)(Int32)a[ i ]; } }
  }

  /// <summary>
  /// Sums over chapters, so chapters must already be set by synchronize or fromJson; a null array
  /// throws on Length.
  /// </summary>
  public int memoryBlockCount        { get {
    int c = 0;
    for ( int i = 0; i < chapters.Length; ++i ) {
      var chapter = chapters[ i ];
      c += chapter.memoryBlockCount;
    }
    return c; } }
  public int memoryBarCount          { get {
    int c = 0;
    for ( int i = 0; i < chapters.Length; ++i ) {
      var chapter = chapters[ i ];
      c += chapter.memoryBarCount;
    }
    return c; } }
  /// <summary>
  /// Counts at most one key per chapter: a chapter with bonusKeyFound adds 1.
  /// </summary>
  public int bonusKeyCount           { get {
    int c = 0;
    for ( int i = 0; i < chapters.Length; ++i ) {
      var chapter = chapters[ i ];
      if ( chapter.bonusKeyFound ) {
        c += 1;
      }
    }
    return c; } }
  /// <summary>
  /// Adds up each chapter's own completion value. completionPercent floors the scaled total, for
  /// example 0.456 becomes 45.6 and then 45.
  /// </summary>
  public float completion            { get {
    float c = 0.0f;
    for ( int i = 0; i < chapters.Length; ++i ) {
      var chapter = chapters[ i ];
      c += chapter.completion;
    }
    return c; } }
  public Int32 completionPercent     { get { return Mathf.FloorToInt( completion * 100.0f ); } }
  public Boolean allFaceblocksUnlocked { get { return faceblocks.allUnlocked; } }
  /// <summary>
  /// Array.TrueForAll returns true for an empty array and throws on a null one.
  /// </summary>
  public Boolean allMayaPicturesUnlocked { get { return Array.TrueForAll( mayaPictures, p => p != PictureState.Locked ); } }
  public Boolean allRobotPicturesUnlocked { get { return Array.TrueForAll( robotPictures, p => p != PictureState.Locked ); } }
  public Boolean allMusicTracksUnlocked { get { return Array.TrueForAll( musicTracks, m => m != MusicTrackState.Locked ); } }
  public Boolean allFaceblocksViewed { get { return faceblocks.allViewed; } }
  /// <summary>
  /// Only an Unlocked entry makes this false, so Locked entries still count as viewed: [Locked,
  /// Viewed] gives true.
  /// </summary>
  public Boolean allMayaPicturesViewed { get { return Array.TrueForAll( mayaPictures, p => p != PictureState.Unlocked ); } }
  public Boolean allRobotPicturesViewed { get { return Array.TrueForAll( robotPictures, p => p != PictureState.Unlocked ); } }

  /// <summary>
  /// The order matters. Chapters are rebuilt first because the robot map, memoryBlockCount and
  /// checkUnlock all read the new array. Array.Resize keeps existing entries, drops extras and pads
  /// new slots with the enum's zero value. Maya picture i unlocks once the total memory blocks
  /// reach mayaUnlocks[i]. With breakpoints {10, 25} and 12 blocks, picture 0 goes from Locked to
  /// Unlocked while picture 1 stays Locked. Only Locked entries are promoted, so Viewed is kept.
  /// </summary>
  public void synchronize( BtmLevelChapters _metaGameTable ) {
    this.synchronizeChapters( _metaGameTable.Chapters );
    this.synchronizeRobotChapters();

    if ( faceblocks == null ) {
      faceblocks      = new FaceblockDictionary();
    }
    faceblocks.synchronize();
    this.checkUnlock( false );

    Array.Resize( ref this.mayaPictures, _metaGameTable.mayaUnlocks.Length );
    int blockCount = this.memoryBlockCount;
    for ( int i = 0; i < _metaGameTable.mayaUnlocks.Length; ++i ) {
      var unlockBreakpoint = _metaGameTable.mayaUnlocks[i];
      if ( blockCount < unlockBreakpoint ) {
        continue;//locked
      }

      if ( this.mayaPictures[ i ] == PictureState.Locked ) {
        this.mayaPictures[ i ] = PictureState.Unlocked;
      }

    }

    // There is one robot picture per robot chapter, in robotChapters order. It unlocks once that
    // chapter is Repaired.
    Array.Resize( ref this.robotPictures, this.robotChapters.Count );
    for ( int i = 0; i < this.robotChapters.Count; ++i ) {
      var chapter = this.robotChapters[ i ];
      
      if ( chapter.state != ChapterState.Repaired ) {
        continue;//locked
      }

      if ( this.robotPictures[ i ] == PictureState.Locked ) {
        this.robotPictures[ i ] = PictureState.Unlocked;
      }
    }

    // Music tracks are only resized here; individual tracks change state through unlockTrack.
    Array.Resize( ref this.musicTracks, _metaGameTable.musicTracksForGallery.Length );
  }

  /// <summary>
  /// The new array follows the table's order. Saved progress is copied by id from the old array,
  /// which this.chapters still holds until the final assignment; the local variable of the same
  /// name is the new one. Saved chapters whose id is no longer in the table are dropped.
  /// </summary>
  private void synchronizeChapters( BtmLevelChapter[] _gameChapters ) {
    int chapterCount = _gameChapters.Length;
    var chapters     = new ChapterSave[chapterCount];

    for ( int i = 0; i < chapterCount; ++i ) {
      var gameChapter = _gameChapters[i];

      var chapter     = chapters[i] = new ChapterSave();
      chapter.init( gameChapter );

      var oldChapter  = (this.chapters == null) ? null : this.getChapter( chapter.id );
      if ( oldChapter == null ) {
        continue;
      }

      chapter.synchronize( oldChapter );
    }

    this.chapters = chapters;
  }

  public LevelInfo getLevelInfo( BtmLevelChapter _gameChapter, BtmLevel _gameLevel ) { return getLevelInfo( _gameChapter.id, _gameLevel.id ); }
  /// <summary>
  /// Asserts and returns null when either id is not found.
  /// </summary>
  public LevelInfo getLevelInfo( string _idChapter, string _idLevel )
  {
    var iChapter = Array.FindIndex( chapters, c => c.id == _idChapter );
    DebugExt.AssertError( () => iChapter != -1 );
    if ( iChapter == -1 ) {
      return null;//something is wrong, file must be out of sync with code
    }
    var chapter = chapters[iChapter];
      
    var iLevel = Array.FindIndex( chapter.levels, l => l.id == _idLevel );
    DebugExt.AssertError( () => iLevel != -1 );
    if ( iLevel == -1 ) {
      return null;//something is wrong, file must be out of sync with code
    }

    return new LevelInfo( iChapter, chapter, iLevel, chapter.levels[iLevel] );
  }

  /// <summary>
  /// The save is updated before checkUnlock so the new totals feed it. Memory blocks are only ever
  /// set, never cleared by a worse run. The bar unlocks only when every block is held in this run:
  /// with memoryBlocksPerLevel 3 and blocks 0 and 2 held, those two are set and the bar is not. For
  /// moves, movesForPar 0 means no record yet; otherwise the lower count is kept. The last level of
  /// a chapter unlocks no next level.
  /// </summary>
  public void onLevelFinished( LevelInfo _levelInfo, BtmAlimentaryStack _inventory, BtmLevel _level ) {
    var chapter    = _levelInfo.chapterSave;
    var levelSave  = _levelInfo.levelSave;

    levelSave.state = LevelState.ExitReached;

    if ( _levelInfo.levelIndex + 1 < chapter.levels.Length ) {
      var nextLevel = chapter.levels[ _levelInfo.levelIndex + 1 ];
      nextLevel.unlock();
    }

    var memoryBarUnlock = true;
    for ( int i = 0; i < MetaGame.memoryBlocksPerLevel; ++i ) {
      if ( _inventory.GetMemoryBlock( i ) ) {
        levelSave.memoryBlockUnlocks[ i ] = true;
      } else {
        memoryBarUnlock = false;
      }
    }

    if ( memoryBarUnlock ) {
      levelSave.memoryBarUnlock = true;
    }

    if ( _level.MoveParDone ) {
      if ( levelSave.movesForPar > 0 ) {
        levelSave.movesForPar = Mathf.Min( levelSave.movesForPar, _level.MoveCount );
      } else {
        levelSave.movesForPar = _level.MoveCount;
      }
      levelSave.moveParDone = true;
    }

    if ( _inventory.HasBonusKey() ) {
      chapter.bonusKeyFound = true;
    }

    if ( chapter.isBigMamaChapter ) {
      chapter.bigMamaBeaten = true;
    }

    this.checkUnlock( false );

    //unlock maya pictures
    int blockCount = memoryBlockCount;
    for ( int i = 0; i < MetaGame.table.mayaUnlocks.Length; ++i ) {
      var unlockBreakpoint = MetaGame.table.mayaUnlocks[ i ];
      if ( blockCount < unlockBreakpoint ) {
        continue;//locked
      }

      if ( this.mayaPictures[ i ] == PictureState.Locked ) {
        Debug.Log( "unlock Maya picture " + i );
        this.mayaPictures[ i ] = PictureState.Unlocked;
        
        _levelInfo.mayaPicturesUnlocked.Add( i );
      }
    }

    // -1 tells the caller that no robot picture unlocked on this finish.
    _levelInfo.robotPictureUnlocked = -1;

    //unlock robot picture
    int iRobot = getRobotChapterIndex( _levelInfo.chapterIndex );
    if ( iRobot != -1 && chapter.state == ChapterState.Repaired && this.robotPictures[ iRobot ] == PictureState.Locked ) {
      Debug.Log( "unlock robot picture " + iRobot );
      this.robotPictures[ iRobot ] = PictureState.Unlocked;
      _levelInfo.robotPictureUnlocked = iRobot;
    }
  }

  /// <summary>
  /// Unknown ids end here. An unknown chapter already yields iLevel -1 from getLevelIndex, so one
  /// check covers both cases. The state is only raised to Played and never lowered, which relies on
  /// the LevelState ordering.
  /// </summary>
  public void onLevelStarted( string _idChapter, string _idLevel ) {
    int iChapter, iLevel;
    getLevelIndex( _idChapter, _idLevel, out iChapter, out iLevel );
    
    if ( iLevel == -1 ) {
      return;
    }
    
    lastChapterPlayed = iChapter;
    lastLevelPlayed   = iLevel;

    var levelSave = chapters[iChapter].levels[iLevel];
    if ( levelSave.state < LevelState.Played ) {
      levelSave.state = LevelState.Played;
    }
  }

  public void unlockAll_cheat() {
    foreach ( var c in chapters ) {
      c.unlockAll_cheat();
    }
  }

  /// <summary>
  /// Requires every gallery array and faceblocks to be non-null, which synchronize guarantees.
  /// Faceblocks that are NotAvailable stay that way.
  /// </summary>
  public void unlockAll_debug() {
    this.introViewed = true;
    foreach (var c in chapters) {
      c.unlockAll_debug();
    }

    faceblocks.unlockAll();

    for ( int i = 0; i < mayaPictures.Length; ++i ) {
      mayaPictures[ i ] = PictureState.Viewed;
    }

    for ( int i = 0; i < robotPictures.Length; ++i ) {
      robotPictures[ i ] = PictureState.Viewed;
    }

    for ( int i = 0; i < musicTracks.Length; ++i ) {
      musicTracks[ i ] = MusicTrackState.Viewed;
    }
  }

  public void clearMovePar() {
    foreach (var c in chapters) {
      c.clearMovePar();
    }
  }

  /// <summary>
  /// The totals are computed once before the loop. A chapter unlocked inside this loop therefore
  /// does not change the figures passed to the chapters after it.
  /// </summary>
  public void checkUnlock( bool _sanityCheck = false ) {
    if ( _sanityCheck ) {
      foreach (var c in chapters) {
        c.sanityCheck();
      }
    }

    int blockCount     = memoryBlockCount;
    int bonusKeyCount  = this.bonusKeyCount;
    float completion   = this.completion;
    for (int i = 0; i < chapters.Length; ++i) {
      var c = chapters[i];
      c.checkUnlock( blockCount, bonusKeyCount, completion, introViewed );
    }
  }

  /// <summary>
  /// Checks a single chapter against the same profile-wide totals that checkUnlock uses, and
  /// returns that chapter's result.
  /// </summary>
  public Boolean unlockIfConditionMet( ChapterSave _chapter ) {
    int blockCount     = memoryBlockCount;
    int bonusKeyCount  = this.bonusKeyCount;
    float completion   = this.completion;
    return _chapter.unlockIfConditionMet( blockCount, bonusKeyCount, completion, introViewed );
  }

  public ChapterSave getChapter( string _idChapter ) {
    // A linear search by id; returns null when no chapter matches, while getChapterIndex returns
    // -1.
    return Array.Find( chapters, c => c.id == _idChapter );
  }
  public Int32 getChapterIndex( string _idChapter ) {
    return Array.FindIndex( chapters, c => c.id == _idChapter );
  }
  /// <summary>
  /// Asserts when the chapter is missing, and returns null if either the chapter or the level is
  /// absent.
  /// </summary>
  public LevelSave getLevel( string _idChapter, string _idLevel ) {
    var chapter = getChapter( _idChapter );
    DebugExt.AssertError( () => chapter != null );
    var level   = (chapter != null) ? chapter.getLevel( _idLevel ) : null;

    return level;
  }
  public void getLevelIndex( string _idChapter, string _idLevel, out Int32 _iChapter, out Int32 _iLevel ) {
    _iChapter = getChapterIndex( _idChapter );
    if ( _iChapter != -1 ) {
      _iLevel   = chapters[_iChapter].getLevelIndex( _idLevel );
    } else {
      DebugExt.LogError( "cannot find chapter '{0}'", _idChapter );
      _iLevel   = -1;
    }
  }
  
  /// <summary>
  /// Must run after synchronizeChapters, since both maps are sized from this.chapters. Robot
  /// chapters are game chapters that are not the big mama chapter; letter chapters are those
  /// flagged isLetter. For chapters [game, letter, game, big-mama game], robotChapterIndices
  /// becomes [0, -1, 1, -1] and letterChapterIndices becomes [-1, 0, -1, -1].
  /// </summary>
  private void synchronizeRobotChapters() {
    this.robotChapters.Clear();
    this.robotChapterIndices = new int[this.chapters.Length];
    
    this.letterChapters.Clear();
    this.letterChapterIndices = new int[this.chapters.Length];

    int ir = 0;
    int il = 0;

    for ( int i = 0; i < this.chapters.Length; ++i ) {
      var chapter = this.chapters[i];

      if ( chapter.gameChapter.isGame && !chapter.isBigMamaChapter ) {
        this.robotChapters.Add( chapter );
        
        this.robotChapterIndices[ i ] = ir;
        ir += 1;
      } else {
        this.robotChapterIndices[ i ] = -1;
      }
      
      if ( chapter.gameChapter.isLetter ) {
        this.letterChapters.Add( chapter );
        
        this.letterChapterIndices[ i ] = il;
        il += 1;
      } else {
        this.letterChapterIndices[ i ] = -1;
      }
    }
  }

  /// <summary>
  /// The argument is a robot-list position, not a timeline index; an out-of-range value throws.
  /// </summary>
  public ChapterSave getRobotChapter( int _iRobotChapter) {
    return robotChapters[_iRobotChapter];
  }
  
  public Int32 getRobotChapterIndex( Int32 _timelineChapterIndex )
  {
    return this.robotChapterIndices[_timelineChapterIndex];
  }
  public Int32 getLetterChapterIndex( Int32 _timelineChapterIndex )
  {
    return this.letterChapterIndices[_timelineChapterIndex];
  }

  /// <summary>
  /// The track is looked up by reference in the gallery table. It sets Unlocked whatever the
  /// previous state was, and nothing changes if the track is absent.
  /// </summary>
  public void unlockTrack( AudioNodesBase _track ) {
    var tracks = MetaGame.table.musicTracksForGallery;
    int iTrack = Array.FindIndex( tracks, t => t.track == _track );
    if ( iTrack != -1 ) {
      musicTracks[ iTrack ] = MusicTrackState.Unlocked;
    }
  }

  [Serializable]
  public class FaceblockDictionary {
    public FaceblockDictionary() {}
    public JsonObject toJson() {
      var j = new JsonObject();
      if ( !System.ArrayExtensions.IsNullOrEmpty( array ) ) { var a = new JsonArray(); for ( int i = 0; i < array.Length; ++i ) { a.Add( new JsonValue( (Enum)array[i] ) ); } j.Add( "array", a ); }
      return j;
    }
    public void fromJson( JsonObject _json ) {
      JsonValue v;
      if ( _json.TryGetValue( "array", out v ) ) { var a = v.Array; var l = a.Length; array = new FaceblockState[l]; for ( int i = 0; i < l; ++i ) { array[ i ] = (FaceblockState)(Int32)a[i]; } }
    }

    [SerializeField] FaceblockState[] array;

    /// <summary>
    /// The array has no entries until synchronize or fromJson runs, so indexing before then fails.
    /// </summary>
    public FaceblockState this[ BtmBlockPalette.PaletteSlot _id ] {
      get { return this.array[ ( int )_id ]; }
      set { this.array[ ( int )_id ] = value; }
    }

    /// <summary>
    /// Resizes to NumSlots. Slots shown in the faceblock view are raised from NotAvailable to
    /// Locked, and any progress beyond that is kept. Slots not shown are forced to NotAvailable.
    /// </summary>
    public void synchronize() {
      Array.Resize( ref this.array, BtmBlockPalette.NumSlots );

      var blockPalette = MetaGame.blockPalette;
      for ( int i = 0; i < this.array.Length; ++i ) {
        if ( blockPalette[ ( BtmBlockPalette.PaletteSlot )i ].showInFaceblock ) {
          if ( this.array[ i ] == FaceblockState.NotAvailable ) {
            this.array[ i ] = FaceblockState.Locked;
          }
        } else {
          this.array[ i ] = FaceblockState.NotAvailable;
        }
      }
    }
    /// <summary>
    /// NotAvailable slots are skipped so slots that are hidden stay hidden.
    /// </summary>
    public void lockAll() {
      for ( int i = 0; i < this.array.Length; ++i ) {
        if ( this.array[ i ] == FaceblockState.NotAvailable ) {
          continue;
        }
        this.array[ i ] = FaceblockState.Locked;
      }
    }
    public void unlockAll() {
      for ( int i = 0; i < this.array.Length; ++i ) {
        if ( this.array[ i ] == FaceblockState.NotAvailable ) {
          continue;
        }
        this.array[ i ] = FaceblockState.Viewed;
      }
    }
    /// <summary>
    /// Only a Locked slot fails the check, so NotAvailable slots never block it.
    /// </summary>
    public Boolean allUnlocked { get {
      for ( int i = 0;i<this.array.Length;++i ) {
        var state = this.array[ i ];
        if ( state == FaceblockState.Locked ) {
          return false;
        }
      }
      return true;
    } }
    public Boolean allViewed { get {
      for ( int i = 0;i<this.array.Length;++i ) {
        var state = this.array[ i ];
        if ( state == FaceblockState.Unlocked ) {
          return false;
        }
      }
      return true;
    } }

    /// <summary>
    /// These conversions let the profile's toJson wrap faceblocks in a JsonValue and let fromJson
    /// cast it back.
    /// </summary>
    public static implicit operator JsonValue( FaceblockDictionary value ) { return new JsonValue( value.toJson() ); }
    public static implicit operator FaceblockDictionary( JsonValue value ) { var d = new FaceblockDictionary(); d.fromJson( value.Object ); return d; }
  }

  /// <summary>
  /// Used by BtmGameSave to write and read each entry of its profiles array.
  /// </summary>
  public static implicit operator JsonValue( BtmGameProfile value ) { return new JsonValue( value.toJson() ); }
  public static implicit operator BtmGameProfile( JsonValue value ) { var p = new BtmGameProfile(); p.fromJson( value.Object ); return p; }
}
