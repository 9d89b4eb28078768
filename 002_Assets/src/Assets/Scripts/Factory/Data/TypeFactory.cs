/*
 * Routes saving and loading of level actors to per-type static save and load methods, chosen by a
 * class-name string. Each public pair either takes the name from the actor's runtime type or
 * accepts it explicitly. A switch then casts the actor, and when saving also the prefab, to that
 * type and calls its method. The two switches list the same names, so data saved under a name can
 * be loaded under it. Any name not listed throws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.Json;
using Action=System.Action;

using Factory.Data;

namespace Factory.Data {

public static class TypeFactory {

	private static Dictionary<string, int> dt, du;
	/// <summary>
	/// GetType().Name is the short class name without its namespace, and matching is exact and
	/// case-sensitive. A subclass with no case of its own therefore throws, even if its base class
	/// has one. A null actor fails here with NullReferenceException before any lookup.
	/// </summary>
	public static JsonObject save(ActorBase _actor , ActorBase _prefab) {
		return save(_actor, _actor.GetType().Name , _prefab);
	}
	/// <summary>
	/// The name may differ from the runtime type, for example a base class name, and then that
	/// class's save runs on the actor. The cast succeeds only when the actor is that type or
	/// derives from it; otherwise it throws InvalidCastException. The prefab is cast to the same
	/// type and passed on unchanged, and a null prefab passes the cast as null.
	/// </summary>
	public static JsonObject save(ActorBase _actor, string _actorType , ActorBase _prefab) {
		switch ( _actorType ) {
			// The global:: prefix makes each cast name the class in the global namespace. Inside
			// Factory.Data a bare name is looked up in Factory.Data first, and the called save
			// resolves through that ordinary lookup.
			case "BtmMoveTile": return BtmMoveTile.save((global::BtmMoveTile)_actor, (global::BtmMoveTile)_prefab );
			case "BtmBlockBase": return BtmBlockBase.save((global::BtmBlockBase)_actor, (global::BtmBlockBase)_prefab );
			case "BtmBlockSplit": return BtmBlockSplit.save((global::BtmBlockSplit)_actor, (global::BtmBlockSplit)_prefab );
			case "BtmBlockSubActor": return BtmBlockSubActor.save((global::BtmBlockSubActor)_actor, (global::BtmBlockSubActor)_prefab );
			case "BtmBlockBigMama": return BtmBlockBigMama.save((global::BtmBlockBigMama)_actor, (global::BtmBlockBigMama)_prefab );
			case "BtmBlockCanon": return BtmBlockCanon.save((global::BtmBlockCanon)_actor, (global::BtmBlockCanon)_prefab );
			case "BtmBlockCollector": return BtmBlockCollector.save((global::BtmBlockCollector)_actor, (global::BtmBlockCollector)_prefab );
			case "BtmBlockDoorBase": return BtmBlockDoorBase.save((global::BtmBlockDoorBase)_actor, (global::BtmBlockDoorBase)_prefab );
			case "BtmBlockDoorItem": return BtmBlockDoorItem.save((global::BtmBlockDoorItem)_actor, (global::BtmBlockDoorItem)_prefab );
			case "BtmBlockFan": return BtmBlockFan.save((global::BtmBlockFan)_actor, (global::BtmBlockFan)_prefab );
			case "BtmBlockGhostSwitch": return BtmBlockGhostSwitch.save((global::BtmBlockGhostSwitch)_actor, (global::BtmBlockGhostSwitch)_prefab );
			case "BtmBlockKey": return BtmBlockKey.save((global::BtmBlockKey)_actor, (global::BtmBlockKey)_prefab );
			case "BtmBlockLaserBase": return BtmBlockLaserBase.save((global::BtmBlockLaserBase)_actor, (global::BtmBlockLaserBase)_prefab );
			case "BtmBlockLaserMirror": return BtmBlockLaserMirror.save((global::BtmBlockLaserMirror)_actor, (global::BtmBlockLaserMirror)_prefab );
			case "BtmBlockMagnet": return BtmBlockMagnet.save((global::BtmBlockMagnet)_actor, (global::BtmBlockMagnet)_prefab );
			case "BtmBlockManualBreak": return BtmBlockManualBreak.save((global::BtmBlockManualBreak)_actor, (global::BtmBlockManualBreak)_prefab );
			case "BtmBlockManualSwitch": return BtmBlockManualSwitch.save((global::BtmBlockManualSwitch)_actor, (global::BtmBlockManualSwitch)_prefab );
			case "BtmBlockMemory": return BtmBlockMemory.save((global::BtmBlockMemory)_actor, (global::BtmBlockMemory)_prefab );
			case "BtmBlockPaint": return BtmBlockPaint.save((global::BtmBlockPaint)_actor, (global::BtmBlockPaint)_prefab );
			case "BtmBlockPipe": return BtmBlockPipe.save((global::BtmBlockPipe)_actor, (global::BtmBlockPipe)_prefab );
			case "BtmBlockPipeEntrance": return BtmBlockPipeEntrance.save((global::BtmBlockPipeEntrance)_actor, (global::BtmBlockPipeEntrance)_prefab );
			case "BtmBlockProximitySwitch": return BtmBlockProximitySwitch.save((global::BtmBlockProximitySwitch)_actor, (global::BtmBlockProximitySwitch)_prefab );
			case "BtmBlockReceiver": return BtmBlockReceiver.save((global::BtmBlockReceiver)_actor, (global::BtmBlockReceiver)_prefab );
			case "BtmBlockSlime": return BtmBlockSlime.save((global::BtmBlockSlime)_actor, (global::BtmBlockSlime)_prefab );
			case "BtmBlockSlimeRecycler": return BtmBlockSlimeRecycler.save((global::BtmBlockSlimeRecycler)_actor, (global::BtmBlockSlimeRecycler)_prefab );
			case "BtmBlockSwitch": return BtmBlockSwitch.save((global::BtmBlockSwitch)_actor, (global::BtmBlockSwitch)_prefab );
			case "BtmBlockVoid": return BtmBlockVoid.save((global::BtmBlockVoid)_actor, (global::BtmBlockVoid)_prefab );
			case "BtmBlockBattery": return BtmBlockBattery.save((global::BtmBlockBattery)_actor, (global::BtmBlockBattery)_prefab );
			case "BtmBlockElectric": return BtmBlockElectric.save((global::BtmBlockElectric)_actor, (global::BtmBlockElectric)_prefab );
			case "BtmBlockElectricAntenna": return BtmBlockElectricAntenna.save((global::BtmBlockElectricAntenna)_actor, (global::BtmBlockElectricAntenna)_prefab );
			case "BtmBlockElectricLink": return BtmBlockElectricLink.save((global::BtmBlockElectricLink)_actor, (global::BtmBlockElectricLink)_prefab );
			case "BtmBlockInventoryCleaner": return BtmBlockInventoryCleaner.save((global::BtmBlockInventoryCleaner)_actor, (global::BtmBlockInventoryCleaner)_prefab );
			// Labels must equal the class name exactly as GetType().Name returns it, with or
			// without the Btm prefix. A renamed class no longer matches its label and falls
			// through to the exception.
			case "BlockSwitchObserver": return BlockSwitchObserver.save((global::BlockSwitchObserver)_actor, (global::BlockSwitchObserver)_prefab );
			case "OrientedBlockWithSwitchElectricBase": return OrientedBlockWithSwitchElectricBase.save((global::OrientedBlockWithSwitchElectricBase)_actor, (global::OrientedBlockWithSwitchElectricBase)_prefab );
			// Characters, enemies and spawners are dispatched exactly like blocks; the switch
			// treats every listed actor class the same way.
			case "Character": return Character.save((global::Character)_actor, (global::Character)_prefab );
			case "Psychobot": return Psychobot.save((global::Psychobot)_actor, (global::Psychobot)_prefab );
			case "Slime": return Slime.save((global::Slime)_actor, (global::Slime)_prefab );
			case "RejectArrow": return RejectArrow.save((global::RejectArrow)_actor, (global::RejectArrow)_prefab );
			case "ForegroundDecoratorSpawner": return ForegroundDecoratorSpawner.save((global::ForegroundDecoratorSpawner)_actor, (global::ForegroundDecoratorSpawner)_prefab );
			case "ScreenBackgroundSpawner": return ScreenBackgroundSpawner.save((global::ScreenBackgroundSpawner)_actor, (global::ScreenBackgroundSpawner)_prefab );
			case "ActorBaseRegister": return ActorBaseRegister.save((global::ActorBaseRegister)_actor, (global::ActorBaseRegister)_prefab );
			case "BtmBlockTrigger": return BtmBlockTrigger.save((global::BtmBlockTrigger)_actor, (global::BtmBlockTrigger)_prefab );
			case "InvisibleBlockBase": return InvisibleBlockBase.save((global::InvisibleBlockBase)_actor, (global::InvisibleBlockBase)_prefab );
			case "PlayerSpawn": return PlayerSpawn.save((global::PlayerSpawn)_actor, (global::PlayerSpawn)_prefab );
			case "Portal": return Portal.save((global::Portal)_actor, (global::Portal)_prefab );
		    case "PortalExit": return PortalExit.save((global::PortalExit)_actor, (global::PortalExit)_prefab );
			// This is reached by any name without a case. A new actor class therefore needs a case
			// here and a matching one in load before it can be saved and restored.
			default:
				throw new Exception("unknown type " + _actorType);
			}
	}

	/// <summary>
	/// The actor must already exist; this method returns nothing, so any effect comes from the
	/// per-type load acting on that actor.
	/// </summary>
	public static void load(ActorBase _actor , JsonObject _actorJson) {
		load(_actor, _actor.GetType().Name , _actorJson);
	}
	/// <summary>
	/// Nothing here checks that the JSON came from a save of the same type. The caller must pass
	/// the name the data was saved under, or rely on the runtime name matching it.
	/// </summary>
	public static void load(ActorBase _actor, string _actorType , JsonObject _actorJson) {
		switch ( _actorType ) {
			// Only the actor is cast; the JSON object is passed as is, so any missing fields or
			// null input are left to the per-type load.
			case "BtmMoveTile": BtmMoveTile.load((global::BtmMoveTile)_actor, _actorJson); break;
			case "BtmBlockBase": BtmBlockBase.load((global::BtmBlockBase)_actor, _actorJson); break;
			case "BtmBlockSplit": BtmBlockSplit.load((global::BtmBlockSplit)_actor, _actorJson); break;
			case "BtmBlockSubActor": BtmBlockSubActor.load((global::BtmBlockSubActor)_actor, _actorJson); break;
			case "BtmBlockBigMama": BtmBlockBigMama.load((global::BtmBlockBigMama)_actor, _actorJson); break;
			case "BtmBlockCanon": BtmBlockCanon.load((global::BtmBlockCanon)_actor, _actorJson); break;
			case "BtmBlockCollector": BtmBlockCollector.load((global::BtmBlockCollector)_actor, _actorJson); break;
			case "BtmBlockDoorBase": BtmBlockDoorBase.load((global::BtmBlockDoorBase)_actor, _actorJson); break;
			case "BtmBlockDoorItem": BtmBlockDoorItem.load((global::BtmBlockDoorItem)_actor, _actorJson); break;
			case "BtmBlockFan": BtmBlockFan.load((global::BtmBlockFan)_actor, _actorJson); break;
			case "BtmBlockGhostSwitch": BtmBlockGhostSwitch.load((global::BtmBlockGhostSwitch)_actor, _actorJson); break;
			case "BtmBlockKey": BtmBlockKey.load((global::BtmBlockKey)_actor, _actorJson); break;
			case "BtmBlockLaserBase": BtmBlockLaserBase.load((global::BtmBlockLaserBase)_actor, _actorJson); break;
			case "BtmBlockLaserMirror": BtmBlockLaserMirror.load((global::BtmBlockLaserMirror)_actor, _actorJson); break;
			case "BtmBlockMagnet": BtmBlockMagnet.load((global::BtmBlockMagnet)_actor, _actorJson); break;
			case "BtmBlockManualBreak": BtmBlockManualBreak.load((global::BtmBlockManualBreak)_actor, _actorJson); break;
			case "BtmBlockManualSwitch": BtmBlockManualSwitch.load((global::BtmBlockManualSwitch)_actor, _actorJson); break;
			case "BtmBlockMemory": BtmBlockMemory.load((global::BtmBlockMemory)_actor, _actorJson); break;
			case "BtmBlockPaint": BtmBlockPaint.load((global::BtmBlockPaint)_actor, _actorJson); break;
			case "BtmBlockPipe": BtmBlockPipe.load((global::BtmBlockPipe)_actor, _actorJson); break;
			case "BtmBlockPipeEntrance": BtmBlockPipeEntrance.load((global::BtmBlockPipeEntrance)_actor, _actorJson); break;
			case "BtmBlockProximitySwitch": BtmBlockProximitySwitch.load((global::BtmBlockProximitySwitch)_actor, _actorJson); break;
			case "BtmBlockReceiver": BtmBlockReceiver.load((global::BtmBlockReceiver)_actor, _actorJson); break;
			case "BtmBlockSlime": BtmBlockSlime.load((global::BtmBlockSlime)_actor, _actorJson); break;
			case "BtmBlockSlimeRecycler": BtmBlockSlimeRecycler.load((global::BtmBlockSlimeRecycler)_actor, _actorJson); break;
			case "BtmBlockSwitch": BtmBlockSwitch.load((global::BtmBlockSwitch)_actor, _actorJson); break;
			case "BtmBlockVoid": BtmBlockVoid.load((global::BtmBlockVoid)_actor, _actorJson); break;
			case "BtmBlockBattery": BtmBlockBattery.load((global::BtmBlockBattery)_actor, _actorJson); break;
			case "BtmBlockElectric": BtmBlockElectric.load((global::BtmBlockElectric)_actor, _actorJson); break;
			case "BtmBlockElectricAntenna": BtmBlockElectricAntenna.load((global::BtmBlockElectricAntenna)_actor, _actorJson); break;
			case "BtmBlockElectricLink": BtmBlockElectricLink.load((global::BtmBlockElectricLink)_actor, _actorJson); break;
			case "BtmBlockInventoryCleaner": BtmBlockInventoryCleaner.load((global::BtmBlockInventoryCleaner)_actor, _actorJson); break;
			case "BlockSwitchObserver": BlockSwitchObserver.load((global::BlockSwitchObserver)_actor, _actorJson); break;
			case "OrientedBlockWithSwitchElectricBase": OrientedBlockWithSwitchElectricBase.load((global::OrientedBlockWithSwitchElectricBase)_actor, _actorJson); break;
			case "Character": Character.load((global::Character)_actor, _actorJson); break;
			case "Psychobot": Psychobot.load((global::Psychobot)_actor, _actorJson); break;
			case "Slime": Slime.load((global::Slime)_actor, _actorJson); break;
			case "RejectArrow": RejectArrow.load((global::RejectArrow)_actor, _actorJson); break;
			case "ForegroundDecoratorSpawner": ForegroundDecoratorSpawner.load((global::ForegroundDecoratorSpawner)_actor, _actorJson); break;
			case "ScreenBackgroundSpawner": ScreenBackgroundSpawner.load((global::ScreenBackgroundSpawner)_actor, _actorJson); break;
			case "ActorBaseRegister": ActorBaseRegister.load((global::ActorBaseRegister)_actor, _actorJson); break;
			case "BtmBlockTrigger": BtmBlockTrigger.load((global::BtmBlockTrigger)_actor, _actorJson); break;
			case "InvisibleBlockBase": InvisibleBlockBase.load((global::InvisibleBlockBase)_actor, _actorJson); break;
		    case "PlayerSpawn": PlayerSpawn.load((global::PlayerSpawn)_actor, _actorJson); break;
			case "Portal": Portal.load((global::Portal)_actor, _actorJson); break;
			case "PortalExit": PortalExit.load((global::PortalExit)_actor, _actorJson); break;
			// An unknown name throws instead of being skipped, and the exception reaches the
			// caller unless it catches it.
			default:
				throw new Exception("unknown type " + _actorType);
		}
	}

}
	
} // namespace Factory.Data
