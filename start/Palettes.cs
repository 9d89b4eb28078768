using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

// The palette assets a level is built from, made in code: a prefab for each block palette slot (the actor's component,
// a box collider and a blank sprite), the materials' rules, the decorations, the screen backgrounds and the tick channels.
public static class Palettes
{
	private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

	// the actor class and material of each slot; slots the game leaves unused stay empty
	private static readonly Dictionary<BtmBlockPalette.PaletteSlot, KeyValuePair<Type, eMaterial>> s_slots = new Dictionary<BtmBlockPalette.PaletteSlot, KeyValuePair<Type, eMaterial>>
	{
		{ BtmBlockPalette.PaletteSlot.DebugGround, Slot<BtmBlockBase>(eMaterial.Ground) },
		{ BtmBlockPalette.PaletteSlot.Ground, Slot<BtmBlockBase>(eMaterial.Ground) },
		{ BtmBlockPalette.PaletteSlot.SlimeBlock, Slot<BtmBlockSlime>(eMaterial.Slime) },
		{ BtmBlockPalette.PaletteSlot.LaserBase, Slot<BtmBlockLaserBase>(eMaterial.None) },
		{ BtmBlockPalette.PaletteSlot.LaserMirror, Slot<BtmBlockLaserMirror>(eMaterial.Mirror) },
		{ BtmBlockPalette.PaletteSlot.Battery, Slot<BtmBlockBattery>(eMaterial.None) },
		{ BtmBlockPalette.PaletteSlot.DoorBase, Slot<BtmBlockDoorBase>(eMaterial.None) },
		{ BtmBlockPalette.PaletteSlot.DoorItem, Slot<BtmBlockDoorItem>(eMaterial.None) },
		{ BtmBlockPalette.PaletteSlot.ElectricAntenna, Slot<BtmBlockElectricAntenna>(eMaterial.None) },
		{ BtmBlockPalette.PaletteSlot.ProximitySwitch, Slot<BtmBlockProximitySwitch>(eMaterial.None) },
		{ BtmBlockPalette.PaletteSlot.Psychobot, Slot<Psychobot>(eMaterial.Psychobot) },
		{ BtmBlockPalette.PaletteSlot.Slime, Slot<Slime>(eMaterial.None) },
		{ BtmBlockPalette.PaletteSlot.Cloud, Slot<BtmBlockSplit>(eMaterial.Cloud) },
		{ BtmBlockPalette.PaletteSlot.Fan, Slot<BtmBlockFan>(eMaterial.None) },
		{ BtmBlockPalette.PaletteSlot.Ice, Slot<BtmBlockSplit>(eMaterial.Ice) },
		{ BtmBlockPalette.PaletteSlot.Sand, Slot<BtmBlockBase>(eMaterial.Sand) },
		{ BtmBlockPalette.PaletteSlot.Wood, Slot<BtmBlockBase>(eMaterial.Wood) },
		{ BtmBlockPalette.PaletteSlot.Iron, Slot<BtmBlockBase>(eMaterial.Iron) },
		{ BtmBlockPalette.PaletteSlot.Obsidian, Slot<BtmBlockBase>(eMaterial.Obsidian) },
		{ BtmBlockPalette.PaletteSlot.Stone, Slot<BtmBlockBase>(eMaterial.Stone) },
		{ BtmBlockPalette.PaletteSlot.Glass, Slot<BtmBlockBase>(eMaterial.Glass) },
		{ BtmBlockPalette.PaletteSlot.PlayerSpawn, Slot<PlayerSpawn>(eMaterial.None) },
		{ BtmBlockPalette.PaletteSlot.GenericReceiver, Slot<BtmBlockReceiver>(eMaterial.None) },
		{ BtmBlockPalette.PaletteSlot.LaserBeamReceiver, Slot<BtmBlockReceiver>(eMaterial.None) },
		{ BtmBlockPalette.PaletteSlot.Portal, Slot<Portal>(eMaterial.None) },
		{ BtmBlockPalette.PaletteSlot.Void, Slot<BtmBlockVoid>(eMaterial.Void) },
		{ BtmBlockPalette.PaletteSlot.Pipe, Slot<BtmBlockPipe>(eMaterial.Pipe) },
		{ BtmBlockPalette.PaletteSlot.PipeEntrance, Slot<BtmBlockPipeEntrance>(eMaterial.Pipe) },
		{ BtmBlockPalette.PaletteSlot.Canon, Slot<BtmBlockCanon>(eMaterial.Canon) },
		{ BtmBlockPalette.PaletteSlot.BackgroundSpawn, Slot<ScreenBackgroundSpawner>(eMaterial.None) },
		{ BtmBlockPalette.PaletteSlot.ManualSwitch, Slot<BtmBlockManualSwitch>(eMaterial.None) },
		{ BtmBlockPalette.PaletteSlot.ManualBreak, Slot<BtmBlockManualBreak>(eMaterial.HandBreakable) },
		{ BtmBlockPalette.PaletteSlot.TNT, Slot<BtmBlockBase>(eMaterial.TNT) },
		{ BtmBlockPalette.PaletteSlot.VoidGlitch, Slot<BtmBlockVoid>(eMaterial.VoidGlitch) },
		{ BtmBlockPalette.PaletteSlot.VoidMecanic, Slot<BtmBlockVoid>(eMaterial.VoidMecanic) },
		{ BtmBlockPalette.PaletteSlot.VoidSlime, Slot<BtmBlockVoid>(eMaterial.VoidSlime) },
		{ BtmBlockPalette.PaletteSlot.VoidWater, Slot<BtmBlockVoid>(eMaterial.VoidWater) },
		{ BtmBlockPalette.PaletteSlot.Fence, Slot<BtmBlockBase>(eMaterial.Fence) },
		{ BtmBlockPalette.PaletteSlot.Exit, Slot<PortalExit>(eMaterial.None) },
		{ BtmBlockPalette.PaletteSlot.InventoryCleaner, Slot<BtmBlockInventoryCleaner>(eMaterial.None) },
		{ BtmBlockPalette.PaletteSlot.SlimeRecycler, Slot<BtmBlockSlimeRecycler>(eMaterial.None) },
		{ BtmBlockPalette.PaletteSlot.GhostSwitch, Slot<BtmBlockGhostSwitch>(eMaterial.Ghost) },
		{ BtmBlockPalette.PaletteSlot.BlockCollector, Slot<BtmBlockCollector>(eMaterial.Collector) },
		{ BtmBlockPalette.PaletteSlot.Memory1, Slot<BtmBlockMemory>(eMaterial.Memory) },
		{ BtmBlockPalette.PaletteSlot.Memory2, Slot<BtmBlockMemory>(eMaterial.Memory) },
		{ BtmBlockPalette.PaletteSlot.Memory3, Slot<BtmBlockMemory>(eMaterial.Memory) },
		{ BtmBlockPalette.PaletteSlot.Magnet, Slot<BtmBlockMagnet>(eMaterial.None) },
		{ BtmBlockPalette.PaletteSlot.Shield, Slot<BtmBlockBase>(eMaterial.None) },
		{ BtmBlockPalette.PaletteSlot.PortalSlime, Slot<Portal>(eMaterial.None) },
		{ BtmBlockPalette.PaletteSlot.PortalPsychobot, Slot<Portal>(eMaterial.None) },
		{ BtmBlockPalette.PaletteSlot.Decorator1x1Spawner, Slot<ForegroundDecoratorSpawner>(eMaterial.None) },
		{ BtmBlockPalette.PaletteSlot.BigMama, Slot<BtmBlockBigMama>(eMaterial.BigMama) },
		{ BtmBlockPalette.PaletteSlot.Key, Slot<BtmBlockKey>(eMaterial.Key) },
		{ BtmBlockPalette.PaletteSlot.Trigger, Slot<BtmBlockTrigger>(eMaterial.None) },
		{ BtmBlockPalette.PaletteSlot.SlimeMama, Slot<Slime>(eMaterial.None) },
		{ BtmBlockPalette.PaletteSlot.Paint, Slot<BtmBlockPaint>(eMaterial.None) },
	};

	// the components of the animated models that actors instantiate (owner class and field)
	private static readonly Dictionary<string, Type[]> s_models = new Dictionary<string, Type[]>
	{
		{ "Psychobot.m_animatedModelPrefab", new[] { typeof(PsychobotAnimationPlayer), typeof(PsychobotAnimationBridge) } },
		{ "Slime.m_animatedModelPrefab", new[] { typeof(SlimeTextureChanger) } },
		{ "BtmBlockCanon.CanonPrefab", new[] { typeof(Canon), typeof(PsychobotAnimationBridge), typeof(Animation) } },
	};

	private static KeyValuePair<Type, eMaterial> Slot<T>(eMaterial _material) where T : ActorBase
	{
		return new KeyValuePair<Type, eMaterial>(typeof(T), _material);
	}

	// the gameplay table's palettes and settings
	public static void Table(BtmGameplayTable _table)
	{
		_table.m_defaultBlockPalette = BlockPalette();
		_table.m_decorationPalette = DecorationPalette();
		_table.m_defaultBackgroundPalette = BackgroundPalette();
		_table.m_tickManagerSetting = TickSettings();
		Assets.SetField(_table, "m_mouthAttractopScaleCurve", AnimationCurve.Linear(0f, 0.2f, 1f, 1f));
		Assets.SetField(_table, "m_mouthAttractopSpeedCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
	}

	// what BtmMain's own object holds for a level: the editor's layer palette and the shader tweaker
	public static void Main(BtmMain _main)
	{
		_main.m_editorLayerPalette = LayerPalette();
		ShaderTweaker tweaker = _main.gameObject.AddComponent<ShaderTweaker>();
		tweaker.Slime = new Material(Shader.Find("Slime"));
		tweaker.Water = new Material(Shader.Find("Water"));
		tweaker.Glitch = new Material(Shader.Find("Glitch"));
	}

	public static BtmBlockPalette BlockPalette()
	{
		BtmBlockPalette palette = ScriptableObject.CreateInstance<BtmBlockPalette>();
		palette.name = "BlockPalette";
		BtmBlockPalette.Block[] blocks = new BtmBlockPalette.Block[BtmBlockPalette.NumSlots];
		for (int i = 0; i < blocks.Length; i++)
		{
			blocks[i] = new BtmBlockPalette.Block();
			KeyValuePair<Type, eMaterial> slot;
			if (s_slots.TryGetValue((BtmBlockPalette.PaletteSlot)i, out slot))
			{
				blocks[i].prefab = Actor((BtmBlockPalette.PaletteSlot)i, slot.Key, slot.Value);
				blocks[i].showInFaceblock = true;
			}
		}
		Assets.SetField(palette, "m_palette", blocks);
		// the editor's block list: the slots a level maker places (not the psychobot, the screen background, the door's
		// items or the void that stands for the level's ground skin)
		int[] notPlaced = { BtmBlockPalette.PsychobotID, (int)BtmBlockPalette.PaletteSlot.BackgroundSpawn, BtmBlockPalette.DoorItemID, BtmBlockPalette.VoidID };
		palette.m_indexer = ScriptableObject.CreateInstance<BtmBlockPaletteIndexer>();
		palette.m_indexer.indexer = Array.FindAll(BtmBlockPalette.SlotIds, id => blocks[id].prefab != null && Array.IndexOf(notPlaced, id) < 0);
		palette.m_materialPalette = MaterialPalette();
		palette.m_btmSpriteSharedMaterial = new Material(Shader.Find("BtmSprite"));
		return palette;
	}

	// the prefab of a slot: the actor on the root, its box collider, and a visual child with a blank animated sprite
	private static ActorBase Actor(BtmBlockPalette.PaletteSlot _slot, Type _type, eMaterial _material)
	{
		ActorBase actor = NewActor(Scene.Prefab(_slot.ToString()), _type, _material);
		actor.AlwaysStatic = _material == eMaterial.Ground || _material.ToString().StartsWith("Void");
		Portal portal = actor as Portal;
		if (portal != null)
			Assets.SetField(portal, "m_type", _slot == BtmBlockPalette.PaletteSlot.PortalSlime ? Portal.ePortalType.Slime : _slot == BtmBlockPalette.PaletteSlot.PortalPsychobot ? Portal.ePortalType.Psychobot : Portal.ePortalType.Block);
		// a split block is drawn in three parts (front, top right, bottom left); the ice's cover hides them until it melts
		BtmBlockSplit split = actor as BtmBlockSplit;
		if (split != null)
		{
			split.All = new tk2dSubSpriteSimple[3];
			for (int i = 0; i < split.All.Length; i++)
				split.All[i] = Scene.Blank(Scene.Child(actor.VisualBase.gameObject, "part" + i)).AddComponent<tk2dSubSpriteSimple>();
			split.indexFront = 0;
			split.indexTopRight = 1;
			split.indexBottomLeft = 2;
			if (_material == eMaterial.Ice)
				split.CoveringAllSpriteOrNil = Scene.Blank(Scene.Child(actor.VisualBase.gameObject, "cover")).AddComponent<tk2dSprite>();
		}
		// the decorations a level maker picks by number
		ForegroundDecoratorSpawner spawner = actor as ForegroundDecoratorSpawner;
		if (spawner != null)
		{
			spawner.Items = new DecorationItem[4];
			for (int i = 0; i < spawner.Items.Length; i++)
				spawner.Items[i] = Decoration("Decoration" + i, typeof(DecorationItem)).GetComponent<DecorationItem>();
		}
		// a pipe entrance opens to the west until the level says otherwise
		if (actor is BtmBlockPipeEntrance)
			Assets.SetField(actor, "m_endDirection", eDirection.West);
		// the collector takes 3x3 cells: the centre and eight sub-actors around it
		BtmBlockCollector collector = actor as BtmBlockCollector;
		if (collector != null)
		{
			collector.m_collider.Size = new Vector2(3f, 3f);
			List<BtmBlockSubActor> around = new List<BtmBlockSubActor>();
			for (int li = 1; li >= -1; li--)
				for (int co = -1; co <= 1; co++)
					if (li != 0 || co != 0)
					{
						GameObject cell = Scene.Blank(Scene.Child(collector.gameObject, "around"));
						cell.transform.localPosition = new Vector3(co, li, 0f);
						around.Add((BtmBlockSubActor)NewActor(cell, typeof(BtmBlockSubActor), eMaterial.Collector));
					}
			collector.SurroundingBlocks = around.ToArray();
			collector.DefaultWaitedVisualPrefab = NewActor(Scene.Prefab("WaitedBlock"), typeof(BtmBlockBase), eMaterial.Neutral);
			// it takes blocks of any material until the level names one
			Assets.SetField(collector, "m_materialWaited", eMaterial.Neutral);
		}
		Scene.Wire(actor, 0);
		// the colliders of its parts (a pipe's beam box) belong to the actor
		foreach (BtmBoxCollider collider in actor.GetComponentsInChildren<BtmBoxCollider>(true))
			if (collider.Actor == null)
				collider.Actor = actor;
		// Big Mama shrinks from one state's size to the next in a straight line over a second: her behaviour multiplies
		// that line by the curve, so a curve that stays at 1 leaves it plain and ends on the next size
		BtmBlockBigMama mama = actor as BtmBlockBigMama;
		if (mama != null)
		{
			Assets.SetField(mama.anim, "scaleCurve", AnimationCurve.Linear(0f, 1f, 1f, 1f));
			Assets.SetField(mama.anim, "scaleCurveSpeed", 1f);
		}
		return actor;
	}

	public static ActorBase NewActor(GameObject _go, Type _type, eMaterial _material)
	{
		ActorBase actor = (ActorBase)_go.AddComponent(_type);
		actor.m_collider = _go.GetComponent<BtmBoxCollider>();
		actor.m_collider.Actor = actor;
		actor.VisualBase = Scene.Blank(Scene.Child(_go, "visual")).transform;
		actor.VisualBase.gameObject.AddComponent<tk2dAnimatedSprite>();
		Assets.SetField(actor, "m_material", _material);
		return actor;
	}

	// an animated model that an actor instantiates: its parts under one child, so that hiding the model hides that child
	private static GameObject Model(string _name, Type[] _parts)
	{
		GameObject go = Scene.Prefab(_name);
		foreach (Type t in _parts)
			go.AddComponent(t);
		foreach (Component c in go.GetComponents<Component>())
			Scene.Wire(c, 1);
		GameObject parts = Scene.Blank(Scene.Child(go, "model"));
		parts.AddComponent<tk2dSprite>();
		while (go.transform.childCount > 1)
			go.transform.GetChild(0).parent = parts.transform;
		return go;
	}

	// the rules of each material: which blocks the psychobot collects, which fall, burn, fly, stick or draw magnets
	public static BtmMaterialPalette MaterialPalette()
	{
		BtmMaterialPalette palette = ScriptableObject.CreateInstance<BtmMaterialPalette>();
		foreach (eMaterial m in Enum.GetValues(typeof(eMaterial)))
		{
			BtmMaterialPaletteItem item = new BtmMaterialPaletteItem();
			bool block = Is(m, eMaterial.Wood, eMaterial.Cloud, eMaterial.Iron, eMaterial.Slime, eMaterial.Sand, eMaterial.Ice, eMaterial.Mirror, eMaterial.Glass, eMaterial.Stone, eMaterial.Obsidian, eMaterial.TNT, eMaterial.Pipe, eMaterial.HandBreakable, eMaterial.Memory, eMaterial.Key);
			item.CanBeCollected = block;
			item.CanFall = block && m != eMaterial.Cloud;
			item.CanFly = Is(m, eMaterial.Cloud, eMaterial.Wood);
			item.CanBurn = m == eMaterial.Wood;
			item.DestroyedByTNT = Is(m, eMaterial.Wood, eMaterial.Cloud, eMaterial.Sand, eMaterial.Ice, eMaterial.Glass, eMaterial.Stone, eMaterial.TNT);
			item.CanBeMagnetAttracted = Is(m, eMaterial.Iron, eMaterial.Mirror);
			item.CanStickWithSameMaterial = m == eMaterial.Slime;
			item.CanStickWithOtherMaterial = m == eMaterial.Slime;
			item.CanStickOtherMaterials = block;
			item.CanReceiveStickSplash = block;
			item.CanBeDestroyedBySlide = m == eMaterial.Cloud;
			item.CanBeDestroyedByCanonSlide = m == eMaterial.Cloud;
			palette.SetItem((int)m, item);
		}
		return palette;
	}

	private static bool Is(eMaterial _m, params eMaterial[] _list)
	{
		return Array.IndexOf(_list, _m) >= 0;
	}

	// the layer of each slot: characters, spawns, portals, exits and ghost switches (found by searches only in the editor)
	// on the player layer (the game spawns exits and slimes there), the screen background on the background layer,
	// decorators in the foreground, blocks on the physics layer
	public static BtmLayer.eBtmLayerType Layer(BtmBlockPalette.PaletteSlot _slot)
	{
		switch (_slot)
		{
			case BtmBlockPalette.PaletteSlot.Psychobot:
			case BtmBlockPalette.PaletteSlot.Slime:
			case BtmBlockPalette.PaletteSlot.SlimeMama:
			case BtmBlockPalette.PaletteSlot.PlayerSpawn:
			case BtmBlockPalette.PaletteSlot.Trigger:
			case BtmBlockPalette.PaletteSlot.GhostSwitch:
			case BtmBlockPalette.PaletteSlot.Portal:
			case BtmBlockPalette.PaletteSlot.PortalSlime:
			case BtmBlockPalette.PaletteSlot.PortalPsychobot:
			case BtmBlockPalette.PaletteSlot.Exit:
				return BtmLayer.eBtmLayerType.BLT_Player;
			case BtmBlockPalette.PaletteSlot.BackgroundSpawn:
				return BtmLayer.eBtmLayerType.BLT_Background1;
			case BtmBlockPalette.PaletteSlot.Decorator1x1Spawner:
				return BtmLayer.eBtmLayerType.BLT_Foreground1;
			default:
				return BtmLayer.eBtmLayerType.BLT_Physics;
		}
	}

	// the editor's layers: every layer shown, each slot on its own layer
	public static BtmLayerPalette LayerPalette()
	{
		BtmLayerPalette palette = ScriptableObject.CreateInstance<BtmLayerPalette>();
		palette.CheckDataSize();
		for (int layer = 0; layer < palette.m_layersAttributes.Length; layer++)
		{
			LayerAttributes attributes = palette.m_layersAttributes[layer];
			attributes.m_layerVisibility = true;
			foreach (BtmBlockPalette.PaletteSlot slot in s_slots.Keys)
				attributes.m_actorVisibility[(int)slot] = (int)Layer(slot) == layer;
		}
		return palette;
	}

	// the decorations the game takes by index: wood fire (0), attraction shield (1), slime stick (2), grab hint (3),
	// cogs (4), move tile (5), canon shield (6), pipe arrows (7), inventory bar (10)
	public static BtmBlockDecorationPalette DecorationPalette()
	{
		BtmBlockDecorationPalette palette = ScriptableObject.CreateInstance<BtmBlockDecorationPalette>();
		GameObject[] items = new GameObject[11];
		items[0] = Follower("Fire", typeof(FireDecorator), "Tr");
		items[1] = Follower("AttractShield", typeof(AttractShield), "TransformLink");
		items[2] = Decoration("SlimeStick", typeof(SlimeStick));
		items[3] = Decoration("GrabHint", typeof(GrabHint));
		items[4] = Decoration("Cogs", typeof(CogsPrefab));
		items[5] = Decoration("MoveTile", typeof(BtmMoveTile));
		items[6] = Follower("CanonShield", typeof(RejectCanonShield), "TransformLink");
		items[7] = Decoration("Arrows", typeof(Arrows));
		items[10] = Decoration("InventoryBar", typeof(InventoryBar));
		Assets.SetField(palette, "m_palette", items);
		return palette;
	}

	// a decoration that moves its own transform onto the block it follows (the wood's fire, the shields)
	private static GameObject Follower(string _name, Type _type, string _transformField)
	{
		GameObject go = Scene.Prefab(_name);
		Component c = go.AddComponent(_type);
		Assets.SetField(c, _transformField, go.transform);
		Scene.Wire(c, 1);
		return go;
	}

	private static GameObject Decoration(string _name, params Type[] _components)
	{
		GameObject go = Scene.Prefab(_name);
		foreach (Type t in _components)
		{
			if (typeof(ActorBase).IsAssignableFrom(t))
				NewActor(go, t, eMaterial.None);
			else
				go.AddComponent(t);
		}
		foreach (Component c in go.GetComponents<Component>())
			Scene.Wire(c, 1);
		return go;
	}

	// one plain background for each skin of each environment
	public static BackgroundPalette BackgroundPalette()
	{
		BackgroundPalette palette = ScriptableObject.CreateInstance<BackgroundPalette>();
		palette.mecanic = Environment("Mecanic", 3);
		palette.slime = Environment("Slime", 1);
		palette.water = Environment("Water", 1);
		return palette;
	}

	private static BackgroundPalette.Environment Environment(string _name, int _skins)
	{
		BackgroundPalette.Environment environment = new BackgroundPalette.Environment();
		environment.skins = new BackgroundPalette.Environment.Skin[_skins];
		for (int i = 0; i < _skins; i++)
		{
			BackgroundPalette.Environment.Skin skin = new BackgroundPalette.Environment.Skin();
			skin.name = _name + i;
			GameObject go = Scene.Prefab("Background" + _name + i);
			ScreenBackground background = go.AddComponent<ScreenBackground>();
			Scene.Wire(background, 1);
			skin.backgrounds = new[] { background };
			environment.skins[i] = skin;
		}
		return environment;
	}

	// the ground's meshes by neighbours (8 bits): a plain unit quad each, filled, without outline
	private static PlaygroundPalette s_playground;

	private static PlaygroundPalette Playground()
	{
		if (s_playground != null)
			return s_playground;
		s_playground = ScriptableObject.CreateInstance<PlaygroundPalette>();
		Mesh quad = new Mesh();
		quad.vertices = new[] { new Vector3(-0.5f, -0.5f), new Vector3(-0.5f, 0.5f), new Vector3(0.5f, 0.5f), new Vector3(0.5f, -0.5f) };
		quad.uv = new Vector2[4];
		quad.triangles = new[] { 0, 1, 2, 0, 2, 3 };
		s_playground.meshes = new BlockMesh[256];
		for (int i = 0; i < s_playground.meshes.Length; i++)
			s_playground.meshes[i] = new BlockMesh { mesh = quad, fillStartIndex = 0, fillEndIndex = 4, outlineQuads = new OutlineQuad[0] };
		s_playground.fillAtlas = new Rect(0f, 0f, 1f, 1f);
		return s_playground;
	}

	// a pipe's beam box for each of its ten link masks: the whole cell
	private static BtmBeamBoxCollideDatabase BeamDatabase()
	{
		BtmBeamBoxCollideDatabase database = ScriptableObject.CreateInstance<BtmBeamBoxCollideDatabase>();
		FieldInfo field = typeof(BtmBeamBoxCollideDatabase).GetField("items", BindingFlags.Instance | BindingFlags.NonPublic);
		Array items = Array.CreateInstance(field.FieldType.GetElementType(), 10);
		for (int i = 0; i < items.Length; i++)
		{
			object item = Activator.CreateInstance(items.GetType().GetElementType(), true);
			Assets.SetField(item, "Size", Vector2.one);
			items.SetValue(item, i);
		}
		field.SetValue(database, items);
		return database;
	}

	// the automatic switch channels: channel n ticks every n seconds
	public static BtmTickManagerSettings TickSettings()
	{
		BtmTickManagerSettings settings = ScriptableObject.CreateInstance<BtmTickManagerSettings>();
		settings.channelInfos = new BtmTickManagerSettings.ChannelInfo[4];
		for (int i = 0; i < settings.channelInfos.Length; i++)
			settings.channelInfos[i] = new BtmTickManagerSettings.ChannelInfo { tickTime = i + 1, customSignal = new AnimationCurve() };
		return settings;
	}

	// the assets a prefab's fields point at that need more than an empty object: the ground meshes, the pipe beam boxes,
	// the animated models
	public static object Asset(object _owner, FieldInfo _field)
	{
		if (_field.FieldType == typeof(PlaygroundPalette))
			return Playground();
		if (_field.FieldType == typeof(BtmBeamBoxCollideDatabase))
			return BeamDatabase();
		Type[] parts;
		if (_field.FieldType == typeof(GameObject) && s_models.TryGetValue(_owner.GetType().Name + "." + _field.Name, out parts))
			return Model(_owner.GetType().Name + "Model", parts);
		return null;
	}

	// each node of an animation player gets a clip named after it, half a second long, held by its Animation
	public static void Clips(AnimationPlayerBase _player)
	{
		foreach (FieldInfo f in _player.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			Clip(_player, f.GetValue(_player) as AnimationPlayerBase.AnimationNode, f.Name);
			AnimationPlayerBase.UberNode uber = f.GetValue(_player) as AnimationPlayerBase.UberNode;
			if (uber != null)
			{
				Clip(_player, uber.nodeIn, f.Name + "In");
				Clip(_player, uber.nodeLoop, f.Name + "Loop");
				Clip(_player, uber.nodeOut, f.Name + "Out");
			}
		}
	}

	private static void Clip(AnimationPlayerBase _player, AnimationPlayerBase.AnimationNode _node, string _name)
	{
		if (_node == null || _node.clip != null)
			return;
		_node.clip = Scene.Clip(_player.gameObject, _name, 0.5f);
		// the psychobot's spit clip tells its bridge when the block leaves the mouth
		if (_player is PsychobotAnimationPlayer && _name == "nodeSpit")
			_node.clip.AddEvent(new AnimationEvent { time = 0.25f, functionName = "SendAnimationEvent", intParameter = (int)PsychobotAnimationEvent.PsychobotAnimationEventReject });
		// Big Mama's chock opens her eyes, then starts her shrink
		if (_player is BigMamaAnimationPlayer && _name == "nodeChock")
		{
			_node.clip.AddEvent(new AnimationEvent { time = 0.25f, functionName = "OpenEye" });
			_node.clip.AddEvent(new AnimationEvent { time = 0.5f, functionName = "LaunchScale" });
		}
	}
}
