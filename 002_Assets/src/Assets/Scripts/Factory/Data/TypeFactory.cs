using System;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.Json;
using Action=System.Action;

using Factory.Data;

namespace Factory.Data {

public static class TypeFactory {

	private static Dictionary<string, int> dt, du;
	public static JsonObject save(ActorBase _actor , ActorBase _prefab) {
		return save(_actor, _actor.GetType().Name , _prefab);
	}
	public static JsonObject save(ActorBase _actor, string _actorType , ActorBase _prefab) {
		switch ( _actorType ) {
			case "BtmMoveTile": return BtmMoveTile.save((BtmMoveTile)_actor, (BtmMoveTile)_prefab );
			case "BtmBlockBase": return BtmBlockBase.save((BtmBlockBase)_actor, (BtmBlockBase)_prefab );
			case "BtmBlockSplit": return BtmBlockSplit.save((BtmBlockSplit)_actor, (BtmBlockSplit)_prefab );
			case "BtmBlockSubActor": return BtmBlockSubActor.save((BtmBlockSubActor)_actor, (BtmBlockSubActor)_prefab );
			case "BtmBlockBigMama": return BtmBlockBigMama.save((BtmBlockBigMama)_actor, (BtmBlockBigMama)_prefab );
			case "BtmBlockCanon": return BtmBlockCanon.save((BtmBlockCanon)_actor, (BtmBlockCanon)_prefab );
			case "BtmBlockCollector": return BtmBlockCollector.save((BtmBlockCollector)_actor, (BtmBlockCollector)_prefab );
			case "BtmBlockDoorBase": return BtmBlockDoorBase.save((BtmBlockDoorBase)_actor, (BtmBlockDoorBase)_prefab );
			case "BtmBlockDoorItem": return BtmBlockDoorItem.save((BtmBlockDoorItem)_actor, (BtmBlockDoorItem)_prefab );
			case "BtmBlockFan": return BtmBlockFan.save((BtmBlockFan)_actor, (BtmBlockFan)_prefab );
			case "BtmBlockGhostSwitch": return BtmBlockGhostSwitch.save((BtmBlockGhostSwitch)_actor, (BtmBlockGhostSwitch)_prefab );
			case "BtmBlockKey": return BtmBlockKey.save((BtmBlockKey)_actor, (BtmBlockKey)_prefab );
			case "BtmBlockLaserBase": return BtmBlockLaserBase.save((BtmBlockLaserBase)_actor, (BtmBlockLaserBase)_prefab );
			case "BtmBlockLaserMirror": return BtmBlockLaserMirror.save((BtmBlockLaserMirror)_actor, (BtmBlockLaserMirror)_prefab );
			case "BtmBlockMagnet": return BtmBlockMagnet.save((BtmBlockMagnet)_actor, (BtmBlockMagnet)_prefab );
			case "BtmBlockManualBreak": return BtmBlockManualBreak.save((BtmBlockManualBreak)_actor, (BtmBlockManualBreak)_prefab );
			case "BtmBlockManualSwitch": return BtmBlockManualSwitch.save((BtmBlockManualSwitch)_actor, (BtmBlockManualSwitch)_prefab );
			case "BtmBlockMemory": return BtmBlockMemory.save((BtmBlockMemory)_actor, (BtmBlockMemory)_prefab );
			case "BtmBlockPaint": return BtmBlockPaint.save((BtmBlockPaint)_actor, (BtmBlockPaint)_prefab );
			case "BtmBlockPipe": return BtmBlockPipe.save((BtmBlockPipe)_actor, (BtmBlockPipe)_prefab );
			case "BtmBlockPipeEntrance": return BtmBlockPipeEntrance.save((BtmBlockPipeEntrance)_actor, (BtmBlockPipeEntrance)_prefab );
			case "BtmBlockProximitySwitch": return BtmBlockProximitySwitch.save((BtmBlockProximitySwitch)_actor, (BtmBlockProximitySwitch)_prefab );
			case "BtmBlockReceiver": return BtmBlockReceiver.save((BtmBlockReceiver)_actor, (BtmBlockReceiver)_prefab );
			case "BtmBlockSlime": return BtmBlockSlime.save((BtmBlockSlime)_actor, (BtmBlockSlime)_prefab );
			case "BtmBlockSlimeRecycler": return BtmBlockSlimeRecycler.save((BtmBlockSlimeRecycler)_actor, (BtmBlockSlimeRecycler)_prefab );
			case "BtmBlockSwitch": return BtmBlockSwitch.save((BtmBlockSwitch)_actor, (BtmBlockSwitch)_prefab );
			case "BtmBlockVoid": return BtmBlockVoid.save((BtmBlockVoid)_actor, (BtmBlockVoid)_prefab );
			case "BtmBlockBattery": return BtmBlockBattery.save((BtmBlockBattery)_actor, (BtmBlockBattery)_prefab );
			case "BtmBlockElectric": return BtmBlockElectric.save((BtmBlockElectric)_actor, (BtmBlockElectric)_prefab );
			case "BtmBlockElectricAntenna": return BtmBlockElectricAntenna.save((BtmBlockElectricAntenna)_actor, (BtmBlockElectricAntenna)_prefab );
			case "BtmBlockElectricLink": return BtmBlockElectricLink.save((BtmBlockElectricLink)_actor, (BtmBlockElectricLink)_prefab );
			case "BtmBlockInventoryCleaner": return BtmBlockInventoryCleaner.save((BtmBlockInventoryCleaner)_actor, (BtmBlockInventoryCleaner)_prefab );
			case "BlockSwitchObserver": return BlockSwitchObserver.save((BlockSwitchObserver)_actor, (BlockSwitchObserver)_prefab );
			case "OrientedBlockWithSwitchElectricBase": return OrientedBlockWithSwitchElectricBase.save((OrientedBlockWithSwitchElectricBase)_actor, (OrientedBlockWithSwitchElectricBase)_prefab );
			case "Character": return Character.save((Character)_actor, (Character)_prefab );
			case "Psychobot": return Psychobot.save((Psychobot)_actor, (Psychobot)_prefab );
			case "Slime": return Slime.save((Slime)_actor, (Slime)_prefab );
			case "RejectArrow": return RejectArrow.save((RejectArrow)_actor, (RejectArrow)_prefab );
			case "ForegroundDecoratorSpawner": return ForegroundDecoratorSpawner.save((ForegroundDecoratorSpawner)_actor, (ForegroundDecoratorSpawner)_prefab );
			case "ScreenBackgroundSpawner": return ScreenBackgroundSpawner.save((ScreenBackgroundSpawner)_actor, (ScreenBackgroundSpawner)_prefab );
			case "ActorBaseRegister": return ActorBaseRegister.save((ActorBaseRegister)_actor, (ActorBaseRegister)_prefab );
			case "BtmBlockTrigger": return BtmBlockTrigger.save((BtmBlockTrigger)_actor, (BtmBlockTrigger)_prefab );
			case "InvisibleBlockBase": return InvisibleBlockBase.save((InvisibleBlockBase)_actor, (InvisibleBlockBase)_prefab );
			case "PlayerSpawn": return PlayerSpawn.save((PlayerSpawn)_actor, (PlayerSpawn)_prefab );
			case "Portal": return Portal.save((Portal)_actor, (Portal)_prefab );
		    case "PortalExit": return PortalExit.save((PortalExit)_actor, (PortalExit)_prefab );
			default:
				throw new Exception("unknown type " + _actorType);
			}
	}

	public static void load(ActorBase _actor , JsonObject _actorJson) {
		load(_actor, _actor.GetType().Name , _actorJson);
	}
	public static void load(ActorBase _actor, string _actorType , JsonObject _actorJson) {
		switch ( _actorType ) {
			case "BtmMoveTile": BtmMoveTile.load((BtmMoveTile)_actor, _actorJson); break;
			case "BtmBlockBase": BtmBlockBase.load((BtmBlockBase)_actor, _actorJson); break;
			case "BtmBlockSplit": BtmBlockSplit.load((BtmBlockSplit)_actor, _actorJson); break;
			case "BtmBlockSubActor": BtmBlockSubActor.load((BtmBlockSubActor)_actor, _actorJson); break;
			case "BtmBlockBigMama": BtmBlockBigMama.load((BtmBlockBigMama)_actor, _actorJson); break;
			case "BtmBlockCanon": BtmBlockCanon.load((BtmBlockCanon)_actor, _actorJson); break;
			case "BtmBlockCollector": BtmBlockCollector.load((BtmBlockCollector)_actor, _actorJson); break;
			case "BtmBlockDoorBase": BtmBlockDoorBase.load((BtmBlockDoorBase)_actor, _actorJson); break;
			case "BtmBlockDoorItem": BtmBlockDoorItem.load((BtmBlockDoorItem)_actor, _actorJson); break;
			case "BtmBlockFan": BtmBlockFan.load((BtmBlockFan)_actor, _actorJson); break;
			case "BtmBlockGhostSwitch": BtmBlockGhostSwitch.load((BtmBlockGhostSwitch)_actor, _actorJson); break;
			case "BtmBlockKey": BtmBlockKey.load((BtmBlockKey)_actor, _actorJson); break;
			case "BtmBlockLaserBase": BtmBlockLaserBase.load((BtmBlockLaserBase)_actor, _actorJson); break;
			case "BtmBlockLaserMirror": BtmBlockLaserMirror.load((BtmBlockLaserMirror)_actor, _actorJson); break;
			case "BtmBlockMagnet": BtmBlockMagnet.load((BtmBlockMagnet)_actor, _actorJson); break;
			case "BtmBlockManualBreak": BtmBlockManualBreak.load((BtmBlockManualBreak)_actor, _actorJson); break;
			case "BtmBlockManualSwitch": BtmBlockManualSwitch.load((BtmBlockManualSwitch)_actor, _actorJson); break;
			case "BtmBlockMemory": BtmBlockMemory.load((BtmBlockMemory)_actor, _actorJson); break;
			case "BtmBlockPaint": BtmBlockPaint.load((BtmBlockPaint)_actor, _actorJson); break;
			case "BtmBlockPipe": BtmBlockPipe.load((BtmBlockPipe)_actor, _actorJson); break;
			case "BtmBlockPipeEntrance": BtmBlockPipeEntrance.load((BtmBlockPipeEntrance)_actor, _actorJson); break;
			case "BtmBlockProximitySwitch": BtmBlockProximitySwitch.load((BtmBlockProximitySwitch)_actor, _actorJson); break;
			case "BtmBlockReceiver": BtmBlockReceiver.load((BtmBlockReceiver)_actor, _actorJson); break;
			case "BtmBlockSlime": BtmBlockSlime.load((BtmBlockSlime)_actor, _actorJson); break;
			case "BtmBlockSlimeRecycler": BtmBlockSlimeRecycler.load((BtmBlockSlimeRecycler)_actor, _actorJson); break;
			case "BtmBlockSwitch": BtmBlockSwitch.load((BtmBlockSwitch)_actor, _actorJson); break;
			case "BtmBlockVoid": BtmBlockVoid.load((BtmBlockVoid)_actor, _actorJson); break;
			case "BtmBlockBattery": BtmBlockBattery.load((BtmBlockBattery)_actor, _actorJson); break;
			case "BtmBlockElectric": BtmBlockElectric.load((BtmBlockElectric)_actor, _actorJson); break;
			case "BtmBlockElectricAntenna": BtmBlockElectricAntenna.load((BtmBlockElectricAntenna)_actor, _actorJson); break;
			case "BtmBlockElectricLink": BtmBlockElectricLink.load((BtmBlockElectricLink)_actor, _actorJson); break;
			case "BtmBlockInventoryCleaner": BtmBlockInventoryCleaner.load((BtmBlockInventoryCleaner)_actor, _actorJson); break;
			case "BlockSwitchObserver": BlockSwitchObserver.load((BlockSwitchObserver)_actor, _actorJson); break;
			case "OrientedBlockWithSwitchElectricBase": OrientedBlockWithSwitchElectricBase.load((OrientedBlockWithSwitchElectricBase)_actor, _actorJson); break;
			case "Character": Character.load((Character)_actor, _actorJson); break;
			case "Psychobot": Psychobot.load((Psychobot)_actor, _actorJson); break;
			case "Slime": Slime.load((Slime)_actor, _actorJson); break;
			case "RejectArrow": RejectArrow.load((RejectArrow)_actor, _actorJson); break;
			case "ForegroundDecoratorSpawner": ForegroundDecoratorSpawner.load((ForegroundDecoratorSpawner)_actor, _actorJson); break;
			case "ScreenBackgroundSpawner": ScreenBackgroundSpawner.load((ScreenBackgroundSpawner)_actor, _actorJson); break;
			case "ActorBaseRegister": ActorBaseRegister.load((ActorBaseRegister)_actor, _actorJson); break;
			case "BtmBlockTrigger": BtmBlockTrigger.load((BtmBlockTrigger)_actor, _actorJson); break;
			case "InvisibleBlockBase": InvisibleBlockBase.load((InvisibleBlockBase)_actor, _actorJson); break;
		    case "PlayerSpawn": PlayerSpawn.load((PlayerSpawn)_actor, _actorJson); break;
			case "Portal": Portal.load((Portal)_actor, _actorJson); break;
			case "PortalExit": PortalExit.load((PortalExit)_actor, _actorJson); break;
			default:
				throw new Exception("unknown type " + _actorType);
		}
	}

}
	
} // namespace Factory.Data
