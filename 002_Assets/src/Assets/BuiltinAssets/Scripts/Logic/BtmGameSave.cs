/*
 * Holds the whole persistent save in static fields: a fixed number of profiles, achievements,
 * community level results, the format version and the last selected profile. Loading reads one
 * save file and parses it. A file that is empty, fails to parse, has another version or has the
 * wrong shape is replaced by fresh data. Every profile is then synchronized with the chapter table
 * and achievements are initialized against theirs. save writes pretty-printed JSON only when the
 * data passes isInit. Community levels are tracked here by level id, outside any profile.
 */
using System;
using UnityEngine;
using Boomlagoon.Json;
using System.Collections.Generic;

[JsonFactory( isStatic=true )]
public static class BtmGameSave {
  /// <summary>
  /// isInit requires exactly this many profiles, so a file with a different count is discarded on
  /// load.
  /// </summary>
  public const Int32                         kProfileCount = 3;
  /// <summary>
  /// load compares the parsed version against this and discards the save on any difference.
  /// </summary>
  private const Int32                        currentVersion = 1;
  private const Boolean                      prettyPrint = true;

  public static BtmGameProfile[]             profiles;
  public static AchievementProfile           achievements;
  public static List< LevelSave >            communityLevels;

  /// <summary>
  /// Stays -1 until a file is parsed or init runs.
  /// </summary>
  public static Int32 version = -1;
  public static Int32 lastProfile = -1;
  
  /// <summary>
  /// Profiles and community levels are omitted when empty, while achievements are always written.
  /// </summary>
  public static JsonObject toJson() {
    var j = new JsonObject();
    j.Add( "version", new JsonValue( (Double)version ) );
    j.Add( "lastProfile", new JsonValue( (Double)lastProfile ) );
    if ( !System.ArrayExtensions.IsNullOrEmpty( profiles ) ) { var a = new JsonArray(); for ( int i = 0; i < profiles.Length; ++i ) { a.Add( new JsonValue( profiles[i] ) ); } j.Add( "profiles", a ); }
    j.Add( "achievements", new JsonValue( achievements ) );
    if ( !System.ArrayExtensions.IsNullOrEmpty( communityLevels ) ) { var a = new JsonArray(); for ( int i = 0; i < communityLevels.Count; ++i ) { a.Add( new JsonValue( communityLevels[i] ) ); } j.Add( "communityLevels", a ); }
    return j;
  }
  public static void fromJson( JsonObject _json ) {
    JsonValue v;
    if ( _json.TryGetValue( "version", out v ) ) { version = (Int32)v; }
    if ( _json.TryGetValue( "lastProfile", out v ) ) { lastProfile = ( Int32 )v; }
    if ( _json.TryGetValue( "profiles", out v ) ) { var a = v.Array; var l = a.Length; profiles = new BtmGameProfile[l]; for ( int i = 0; i < l; ++i ) { profiles[ i ] = ( BtmGameProfile )a[ i ]; } }
    if ( _json.TryGetValue( "achievements", out v ) ) { achievements = ( AchievementProfile )v; }
    if ( _json.TryGetValue( "communityLevels", out v ) ) { var a = v.Array; var l = a.Length; communityLevels = new List<LevelSave>( l ); for ( int i = 0; i < l; ++i ) { communityLevels.Add( ( LevelSave )a[ i ] ); } }
  }

  /// <summary>
  /// The shape check used by both load and save: all three collections are present and there are
  /// exactly kProfileCount profiles.
  /// </summary>
  public static Boolean isInit { get {
    return BtmGameSave.profiles != null &&
      BtmGameSave.profiles.Length == kProfileCount &&
      BtmGameSave.achievements != null &&
      BtmGameSave.communityLevels != null;
  } }

  /// <summary>
  /// Any achievements that are already present, such as ones parsed from a file rejected later, are
  /// kept; profiles and community levels are replaced.
  /// </summary>
  private static void init() {
    version     = currentVersion;
    lastProfile = -1;
    
    BtmGameSave.profiles = new BtmGameProfile[kProfileCount];
    for ( int i = 0; i < kProfileCount; ++i ) {
      BtmGameSave.profiles[i] = new BtmGameProfile();
    }

    if ( BtmGameSave.achievements == null ) {
      BtmGameSave.achievements = new AchievementProfile();
      BtmGameSave.achievements.init();
    }

    BtmGameSave.communityLevels = new List< LevelSave >();
  }

  /// <summary>
  /// The replacement is synchronized with MetaGame.table before it is stored. If the cleared slot
  /// was the current profile, current is reassigned, which fires onProfileLoaded.
  /// </summary>
  public static void clearProfile( int _iProfile ) {
    var oldProfile = ( BtmGameSave.profiles[_iProfile] == BtmGameProfile.current );

    var profile = new BtmGameProfile();
    profile.synchronize( MetaGame.table );

    BtmGameSave.profiles[_iProfile] = profile;
    if ( oldProfile ) {
      BtmGameProfile.current = profile;
    }
  }

  public static void clearCurrentProfile() {
    // Relies on loadProfile having set lastProfile, since it starts at -1.
    BtmGameSave.clearProfile( lastProfile );
  }

  /// <summary>
  /// Profiles are synchronized whether they came from the file or from init. Debug command-line
  /// options can then reset achievements or unlock one profile.
  /// </summary>
  public static void load( BtmLevelChapters _metaGameTable, AchievementTable _gameAchievements ) {
    if (!BtmGameSave.load()) {
      Debug.Log( "creating new GameSave data" );
      BtmGameSave.init();
    }

    foreach (var profile in BtmGameSave.profiles) {
      profile.synchronize( _metaGameTable );
    }

    BtmGameSave.achievements.init( _gameAchievements );
    if ( CommandLineArguments.clearAchievements ) { BtmGameSave.clearAchievements( _gameAchievements ); }

    if ( CommandLineArguments.unlockAllDebugProfileIndex != -1 ) {
      BtmGameSave.profiles[ CommandLineArguments.unlockAllDebugProfileIndex ].unlockAll_debug();
    }
  }

  /// <summary>
  /// The selection is persisted at once, so the save records lastProfile immediately.
  /// </summary>
  public static void loadProfile( Int32 _iProfile ) {
    Debug.Log( "load profile " + _iProfile );
    BtmGameProfile.current = BtmGameSave.profiles[ _iProfile ];

    BtmGameSave.lastProfile = _iProfile;
    BtmGameSave.save();
  }

  /// <summary>
  /// Returns false on empty content, a parse exception, a version mismatch or a failed isInit, and
  /// the caller then calls init. Profiles are nulled first so that a file without them fails
  /// isInit. A missing community list is defaulted so it alone does not fail the check.
  /// </summary>
  static Boolean load() {
    var content = BtmGameSave.readSave();
    if (String.IsNullOrEmpty(content)) {
      return false;
    }

    BtmGameSave.profiles = null;

    try {
      var json = JsonObject.Parse(content);
      BtmGameSave.fromJson( json );
    } catch (Exception ex) {
      Debug.LogException(ex);
      return false;
    }

    if ( BtmGameSave.communityLevels == null ) {
      BtmGameSave.communityLevels = new List< LevelSave >();
    }

    if ( BtmGameSave.version != currentVersion ) {
      DebugExt.LogWarning( "GameSave version mismatch, GameSave will be cleared:\n'{0}'", content );
      return false;
    }

    if ( !BtmGameSave.isInit ) {
      DebugExt.LogWarning( "GameSave data is invalid and will be cleared:\n'{0}'", content );
      return false;
    }

    return true;
  }

  /// <summary>
  /// Nothing is written when the data fails isInit, so a half-loaded state never overwrites the
  /// file.
  /// </summary>
  public static void save()
  {
    if ( !BtmGameSave.isInit ) {
      return;
    }

    var content = BtmGameSave.toJson().ToString(prettyPrint);
    BtmGameSave.writeSave(content);
  }

  private const String kSaveFileName = "tetrobot.sav";
  static String readSave()
  {
    return GameSaveUtility.readFile( kSaveFileName );
  }
  static void writeSave(String _content)
  {
    GameSaveUtility.writeFile( kSaveFileName, _content );
  }
  static void clearSave()
  {
    GameSaveUtility.deleteFile( kSaveFileName );
  }

  /// <summary>
  /// Replaces the achievement profile with a fresh one built from the given table.
  /// </summary>
  public static void clearAchievements( AchievementTable _achievementTable ) {
    Debug.Log( "clearing achievements..." );
    achievements = new AchievementProfile();
    achievements.init( _achievementTable );
  }

  public static LevelSave getCommunityLevel( String _id ) {
    return communityLevels.Find( l => l.id == _id );
  }

  /// <summary>
  /// A new entry gets a memoryBlockUnlocks array sized to memoryBlocksPerLevel, so the finish logic
  /// can index it, and is appended to communityLevels.
  /// </summary>
  private static LevelSave getOrCreateCommunityLevel( String _id ) {
    var level = getCommunityLevel( _id );
    if ( level == null ) {
      level = new LevelSave();
      level.id  = _id;
      level.memoryBlockUnlocks = new bool[MetaGame.memoryBlocksPerLevel];
      communityLevels.Add( level );
    }

    return level;
  }

  /// <summary>
  /// The level's goal decides what counts. With no goal, any finish unlocks the bar. The memory
  /// blocks goal follows the campaign rule: blocks are kept once set and the bar needs all of them
  /// in one run. For a bonus key the bar means the key was collected; for big mama any finish sets
  /// it. Both of those clear the block flags. An unknown goal throws.
  /// </summary>
  public static void onCommunityLevelFinished( BtmLevel _level, BtmAlimentaryStack _inventory ) {
    var levelSave = getOrCreateCommunityLevel( _level.id );
    levelSave.state = LevelState.ExitReached;

    switch ( _level.goal ) {
    case LevelGoal.None         : {
        levelSave.memoryBarUnlock  = true;
      } break;
    case LevelGoal.MemoryBlocks : {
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
      } break;
    case LevelGoal.BonusKey     : {
        if ( _inventory.HasBonusKey() ) {
          levelSave.memoryBarUnlock = true;
        }
        for ( int i = 0; i < MetaGame.memoryBlocksPerLevel; ++i ) {
          levelSave.memoryBlockUnlocks[ i ] = false;
        }
      } break;
    case LevelGoal.BigMama      : {
        levelSave.memoryBarUnlock = true;
        for ( int i = 0; i < MetaGame.memoryBlocksPerLevel; ++i ) {
          levelSave.memoryBlockUnlocks[ i ] = false;
        }
      } break;
    default: throw new ArgumentOutOfRangeException();
    }
    
  }

  public static void onCommunityLevelStarted( BtmLevel _level ) {
    var levelSave = getOrCreateCommunityLevel( _level.id );

    // A level already finished is not moved back to Played.
    if ( levelSave.state != LevelState.ExitReached ) {
      levelSave.state = LevelState.Played;
    }
  }
}
