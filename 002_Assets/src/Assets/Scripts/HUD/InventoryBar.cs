/*
 * Draws a sliding HUD bar as three cached quads (a stretched middle and two end caps) with
 * Graphics.DrawMesh each Update, and overlays slot, halo and selection sprites in LateUpdate. A
 * four-state visibility machine moves the bar between HideOffset and ShowOffset along
 * curveShowHide. Setters that change size, border ratio or support colour rebuild every quad, and
 * flipping Full swaps the material set. Blink starts a timed colour and shake animation that
 * Update advances and that ends by calling Blink(None) on itself. Update does nothing until a
 * level exists, and LateUpdate does nothing until DockBar is assigned.
 */
using UnityEngine;

public class InventoryBar:MonoBehaviour
{
	public tk2dSprite				EmptySlot;
	public CircleTrailItem			SelectionFront;
	public CircleTrailItem			SelectionBack;
	public tk2dSprite				SelectionMark;
	public Material					BorderMaterial;
	public Material					BorderMaterialFull;
	public Material					MiddleMaterial;
	public Material					MiddleMaterialFull;
	public Material					DecoratorMaterial;
	public Material					BorderMaterialRightOrNil;
	public float					BorderTextureRatio=6;
	private Material				borderMaterialLeft;
	private Material				borderMaterialRight;
	private Material				middleMaterial;
	public tk2dSprite				DeviceRight;
	public tk2dSprite				DeviceLeft;
	public tk2dSprite				DeviceRightLight;
	public tk2dSprite				DeviceLeftLight;
	[HideInInspector][SerializeField]
	private float 					selectionHaloFactorScale=1;
	private Mesh					meshMiddle;
	private Mesh					meshBorderLeft;
	private Mesh					meshBorderRight;
	private Transform				tr;
	
	
	//bar visibility
	
	protected				enum eVisibleState
	{Visible=0,Hidden,
	Showing,Hidding,}
	private eVisibleState			visibleState=eVisibleState.Hidden;
	
	/// <summary>
	/// Progress of the show/hide slide: 0 is the hidden height and 1 is the shown height; it is the
	/// input to curveShowHide.
	/// </summary>
	private float					tHideToShow=0;
	private bool					visible=false;
	[SerializeField][HideInInspector]
	private AnimationCurve			curveShowHide=null;
	[HideInInspector][SerializeField]
	private float					speedShowHide=2;
	[SerializeField][HideInInspector]
	private float					showffset=0;
	[SerializeField][HideInInspector]
	private float					hideOffset=-2;
	[SerializeField][HideInInspector]
	private Vector2					offset=Vector2.zero;
	[HideInInspector][SerializeField]
	private float					usedBorderRatio=0.5f;
	/// <summary>
	/// Added to the bar's drawn x and to both device positions every Update.
	/// </summary>
	public float AdditionnalOffset;
	[SerializeField][HideInInspector]
	private AnimationCurve			curveShakeFull;
	[HideInInspector][SerializeField]
	private Color 					supportColor=Color.white;
	[SerializeField][HideInInspector]
	private Color 					supportEmptyColor=Color.white;
	[HideInInspector][SerializeField]
	private Color 					supportFullColor=Color.white;
	[SerializeField][HideInInspector]
	private AnimationCurve			supportEmptyToFullColorCurve;
	[HideInInspector][SerializeField]
	private float					supportEmptyToFullColorCurveSpeed=1;
	[SerializeField][HideInInspector]
	private AnimationCurve			addItemColorCurve;
	[HideInInspector][SerializeField]
	private float					addItemColorCurveSpeed=1;
	
	public enum BlinkType
	{
		None,
		Full,
		FullShake,
		Added,
	}
	
	private BlinkType 				blinkType=BlinkType.None;
	private bool					bBlinking=false;
	private float					blinkTime;
	[SerializeField][HideInInspector]
	private Vector3					deviceRightOffset;
	[HideInInspector][SerializeField]
	private Vector3					deviceLeftOffset;
	[HideInInspector][SerializeField]
	private float 					width=1;
	[HideInInspector][SerializeField]
	private float 					height=1;
	[HideInInspector][SerializeField]
	private float 					heightDecoScale=1;
	[HideInInspector][SerializeField]
	private bool 					bFull;
	/// <summary>
	/// Z offsets that put the front halo ahead of the actor visual and the back halo behind it.
	/// </summary>
	private Vector3					OffsetFront=new Vector3(0,0,-.1f);
	private Vector3					OffsetBack=new Vector3(0,0,0.01f);
	private float					hilightTime;
	/// <summary>
	/// The halo pulses between these two scale offsets.
	/// </summary>
	private Vector3					MinHilightScaleOffset=new Vector3(-0.05f,-0.12f,0);
	private Vector3					MaxHilightScaleOffset=new Vector3(0.05f,0.12f,0);
	private float					HilighOffsetSpeed=6;
	private Vector3					HilighOffset=Vector3.zero;
	/// <summary>
	/// One colour buffer shared by every mesh build, one entry per quad vertex.
	/// </summary>
	private Color[]					colors=new Color[4];
	private MaterialPropertyBlock	propertyBlock;
	/// <summary>
	/// Two triangles over the quad vertex order top-left, top-right, bottom-left, bottom-right.
	/// </summary>
	private static int[] triangles=new int[]{0,1,2,2,1,3};
	public DockBar DockBar{get;set;}
	public BtmHudAlimentaryStack Hud{get;set;}
	
	/// <summary>
	/// Hidden and Visible snap to the end position and progress; Showing only activates the object,
	/// and Hidding has no case, so the object stays active while Update slides it down. Without
	/// _bForce, asking for the current state does nothing.
	/// </summary>
	private void _goToVisibleState(eVisibleState _state,bool _bForce=false)
	{
		if(!_bForce &&
		   _state==visibleState)
			return;
		switch(_state)
		{
		case eVisibleState.Showing:
			_setVisible(true);
			break;
		case eVisibleState.Hidden:
			Vector3 pos=tr.localPosition;
			pos.y=HideOffset;
			tr.localPosition=pos;
			tHideToShow=0;
			_setVisible(false);
			DeviceLeftLight.gameObject.SetActive(false);
			DeviceRightLight.gameObject.SetActive(false);
			break;
		case eVisibleState.Visible:
			Vector3 pos2=tr.localPosition;
			pos2.y=ShowOffset;
			tr.localPosition=pos2;
			tHideToShow=1;
			_setVisible(true);
			break;
		}
		
		visibleState=_state;
	}
	
	private void _setVisible(bool _bValue)
	{
		visible=_bValue;
		// Deactivating the object stops Update, so a Hidden bar no longer animates; reactivating
		// it runs OnEnable, which rebuilds materials and meshes.
		gameObject.SetActive(visible);
	}
	
	public bool Visible
	{
		get
		{
			// False during Showing, so callers see true only once the slide has finished.
			return visibleState==eVisibleState.Visible;
		}
		set
		{
			// Only starts a slide; reversing halfway keeps tHideToShow, so the bar slides back
			// from where it is.
			if(value)
			{
				if(visibleState==eVisibleState.Hidden ||
				   visibleState==eVisibleState.Hidding)
				{
					_goToVisibleState(eVisibleState.Showing);
				}
			}
			else
			{
				if(visibleState==eVisibleState.Visible ||
				   visibleState==eVisibleState.Showing)
				{
					_goToVisibleState(eVisibleState.Hidding);
				}
			}
		}
	}
	public void SetVisibilityForced(bool _bVisible)
	{
		// Snaps straight to the end state, skipping the slide.
		_goToVisibleState(_bVisible?eVisibleState.Visible:eVisibleState.Hidden,true);
	}
	
	[BtmEditorLiveDebugViewData("DebugShow")]
	public bool DebugShow
	{
		get
		{
			// Always reads false, so the debug toggle works as a button that only triggers the
			// setter.
			return false;
		}
		set
		{
			Visible=true;
		}
	}
	
	[BtmEditorLiveDebugViewData("DebugHide")]
	public bool DebugHide
	{
		get
		{
			return false;
		}
		set
		{
			Visible=false;
		}
	}
	[BtmEditorLiveTweakData("SelectionHaloFactorScale")]
	public float SelectionHaloFactorScale
	{
		get{return selectionHaloFactorScale;}
		set
		{
			selectionHaloFactorScale=value;
		}
	}
	[BtmEditorLiveTweakData("CurveShowHide")]
	public AnimationCurve CurveShowHide
	{
		get{return curveShowHide;}
		set
		{
			curveShowHide=value;
		}
	}
	[BtmEditorLiveTweakData("SpeedShowHide")]
	public float SpeedShowHide
	{
		get{return speedShowHide;}
		set
		{
			speedShowHide=value;
		}
	}
	[BtmEditorLiveTweakData("ShowOffset")]
	public float ShowOffset
	{
		get{return showffset;}
		set
		{
			showffset=value;
		}
	}
	[BtmEditorLiveTweakData("HideOffset")]
	public float HideOffset
	{
		get{return hideOffset;}
		set
		{
			hideOffset=value;
		}
	}
	[BtmEditorLiveTweakData("UsedBorderRatio")]
	public Vector2 Offset
	{
		get{return offset;}
		set
		{
			offset=value;
		}
	}
	[BtmEditorLiveTweakData("UsedBorderRatio")]
	public float UsedBorderRatio
	{
		get{return usedBorderRatio;}
		set
		{
			usedBorderRatio=value;
			// The border ratio is baked into the vertices, so the meshes must be rebuilt.
			_buildMeshes();
		}
	}
	[BtmEditorLiveTweakData("CurveShakeFull")]
	public AnimationCurve CurveShakeFull
	{
		get{return curveShakeFull;}
		set{curveShakeFull=value;}
	}
	[BtmEditorLiveTweakData("SupportColor")]
	public Color SupportColor
	{
		get{return supportColor;}
		set
		{
			supportColor=value;
			// The colour lives in the vertex colours, so every set rebuilds all three meshes;
			// blink animations set it each frame.
			_buildMeshes();
		}
	}
	[BtmEditorLiveTweakData("SupportEmptyColor")]
	public Color SupportEmptyColor
	{
		get{return supportEmptyColor;}
		set{supportEmptyColor=value;}
	}
	[BtmEditorLiveTweakData("SupportFullColor")]
	public Color SupportFullColor
	{
		get{return supportFullColor;}
		set{supportFullColor=value;}
	}
	[BtmEditorLiveTweakData("SupportEmptyToFullColorCurve")]
	public AnimationCurve SupportEmptyToFullColorCurve
	{
		get{return supportEmptyToFullColorCurve;}
		set{supportEmptyToFullColorCurve=value;}
	}
	[BtmEditorLiveTweakData("SupportEmptyToFullColorCurveSpeed")]
	public float SupportEmptyToFullColorCurveSpeed
	{
		get{return supportEmptyToFullColorCurveSpeed;}
		set{supportEmptyToFullColorCurveSpeed=value;}
	}
	
	[BtmEditorLiveTweakData("AddItemColorCurve")]
	public AnimationCurve AddItemColorCurve
	{
		get{return addItemColorCurve;}
		set{addItemColorCurve=value;}
	}
	[BtmEditorLiveTweakData("AddItemColorCurveSpeed")]
	public float AddItemColorCurveSpeed
	{
		get{return addItemColorCurveSpeed;}
		set{addItemColorCurveSpeed=value;}
	}
	
	[BtmEditorLiveTweakData("DeviceRightOffset")]
	public Vector3 DeviceRightOffset
	{
		get{return deviceRightOffset;}
		set{deviceRightOffset=value;}
	}
	[BtmEditorLiveTweakData("DeviceLeftOffset")]
	public Vector3 DeviceLeftOffset
	{
		get{return deviceLeftOffset;}
		set{deviceLeftOffset=value;}
	}
	[BtmEditorLiveTweakData("Width")]
	public float Width
	{
		get{return width;}
		set
		{
			// Negative widths clamp to 0, and an unchanged value skips the rebuild.
			if(value<0)
				value=0;
			if(width!=value)
			{
				width=value;
				_buildMeshes();
			}
		}
	}
	[BtmEditorLiveTweakData("Height")]
	public float Height
	{
		get{return height;}
		set
		{
			if(height!=value)
			{
				height=value;
				_buildMeshes();
			}
		}
	}
	[BtmEditorLiveTweakData("HeightDecoScale")]
	public float HeightDecoScale
	{
		get{return heightDecoScale;}
		set
		{
			if(heightDecoScale!=value)
			{
				heightDecoScale=value;
				_buildMeshes();
			}
		}
	}
	[BtmEditorLiveTweakData("Full")]
	public bool Full
	{
		get{return bFull;}
		set
		{
			if(bFull!=value)
			{
				bFull=value;
				_onFullChanged();
			}
		}
	}
	
	private void OnEnable()
	{
		_setMaterials();
		_buildMeshes();
	}
	
	private void Awake()
	{
		
		// Both must exist before _goToVisibleState, which moves tr.
		propertyBlock=new MaterialPropertyBlock();
		tr=transform;
		_setMaterials();
		_buildMeshes();
		// Forced because visibleState already starts as Hidden and an unforced call would return
		// early; this parks the bar at HideOffset and deactivates it until shown.
		_goToVisibleState(eVisibleState.Hidden,true);
	}
	
	private void Start()
	{
		EmptySlot.gameObject.SetActive(false);
		SelectionMark.gameObject.SetActive(false);
		gameObject.setLayerRecursively(gameObject.layer);
	}
	
	public void Init()
	{
		// Puts the bar at the hidden height and x 0 without changing the visibility state.
		tr.localPosition=new Vector3(0,HideOffset,0);
	}
		
	private void Update()
	{
		//we must be attached to level==in game
		if(BtmMain.Instance.Level==null)
			return;
		_updateVisibilityState();
		_updateFullInventoryBlink();
		// World anchor for the frame: the middle quad is centred here and the caps are placed at
		// its left and right edges.
		Vector3 pos=tr.position;
		pos.x+=offset.x+AdditionnalOffset;
		pos.y+=offset.y;
		Vector3 posOffset=pos;
		int layer=gameObject.layer;
		
		//draw inventory frame
		Graphics.DrawMesh(meshMiddle,posOffset,tr.rotation,middleMaterial,layer);
		
		// The left cap spans from minus its width to 0 around its pivot, so drawing it at the
		// middle's left edge makes it end there; e.g. width 4 and cap width 0.5 put it at
		// -2.5..-2.
		posOffset.x-=width*.5f;
		Graphics.DrawMesh(meshBorderLeft,posOffset,tr.rotation,borderMaterialLeft,layer);
		// Uses local position, so Offset is not applied here, only AdditionnalOffset.
		DeviceLeft.transform.localPosition=DeviceLeftOffset+new Vector3(-width*.5f+AdditionnalOffset,0);
		
		
		// Starts again from the anchor because posOffset was shifted left for the left cap.
		posOffset=pos;
		posOffset.x+=width*.5f;
		Graphics.DrawMesh(meshBorderRight,posOffset,tr.rotation,borderMaterialRight,layer);
		DeviceRight.transform.localPosition=DeviceRightOffset+new Vector3(width*.5f+AdditionnalOffset,0);
	}
	
	//returns the position of the center of the device icons (left and right bars) in screen space.
	public Vector3 GetLeftBoundScreen()
	{
		return getScreenPos(DeviceLeft.transform.position);
	}
	
	public Vector3 GetRightBoundScreen()
	{
		return getScreenPos(DeviceRight.transform.position);
	}
	
	private Vector3 getScreenPos(Vector3 _worldPos)
	{
		// Screen positions come from the HUD game camera.
		Camera cam=BtmMain.Instance.MainCamera.HudGameCamera;
		return cam.WorldToScreenPoint(_worldPos);
	}

	private void LateUpdate()
	{
		//draw intentory slot sprites
		if(DockBar==null)
			return;
		// One empty slot sprite is drawn per DockBar slot on every frame.
		for(int i=0;i<DockBar.NumSlot;i++)
		{
			EmptySlot.DrawAt(DockBar.GetBaseSlotMatrix(i,true,0),null,null,8);
		}
		//drawn background for hilighted device
		if(DockBar.SlotToHilight>-1)
		{
			//drawn the selection highlight circle
			ActorBase activeActor=Hud.Controller.GetInventoryActor(DockBar.SlotToHilight);
			// A highlighted slot can have no actor, in which case no halo is drawn.
			if(activeActor!=null)
			{
				//get graphic centerpiece
				Transform root=activeActor.VisualBase.transform;
				//compute overral scale=items' visual scale
				float haloScale=SelectionHaloFactorScale;
				Vector3 halo=new Vector3(haloScale,haloScale,haloScale);
				halo=halo.mult(root.lossyScale);
				//amplitude
				float a=Mathf.Sin(hilightTime*HilighOffsetSpeed)*.5f+.5f;
				HilighOffset.x=Mathf.Lerp(MinHilightScaleOffset.x,MaxHilightScaleOffset.x,a);
				HilighOffset.y=Mathf.Lerp(MinHilightScaleOffset.y,MaxHilightScaleOffset.y,a);
				// Advances only while an actor is highlighted.
				hilightTime+=Time.deltaTime;
				halo+=HilighOffset;
				//add inverted halo
				Color haloColBack=SelectionBack.Sprite.color;
				// Alpha pulses between 0.5 and 1 and the colour is premultiplied by it, e.g. a=0
				// gives alpha 0.5 and halves r, g and b.
				haloColBack.a=Mathf.Lerp(0.5f,1,a);
				haloColBack.r*=haloColBack.a;
				haloColBack.g*=haloColBack.a;
				haloColBack.b*=haloColBack.a;
				//back and front
				propertyBlock.Clear();
				propertyBlock.AddColor("_Color",haloColBack);
				
				
				
				
				
				SelectionBack.DrawAt(root.position+OffsetBack,root.rotation,halo,propertyBlock,8);
				SelectionFront.DrawAt(root.position+OffsetFront,root.rotation,halo,propertyBlock,8);
			}
		}
		//draw selection marker
		ActorBase selected=Hud.Controller.SelectedActor();
		if(selected!=null)
		{
			Transform root=selected.VisualBase.transform;
			// The actor visual's local z is passed as the marker's depth.
			SelectionMark.DrawAt(DockBar.GetBaseSlotMatrix(Hud.Controller.SelectedActorSlot(),false,root.localPosition.z),null,null,8);
		}
	}
	
	private void _updateVisibilityState()
	{
		switch(visibleState)
		{
		case eVisibleState.Showing:
			// Height is HideOffset + (ShowOffset-HideOffset)*curve(t), e.g. Show 0, Hide -2, a
			// linear curve and t 0.25 give -1.5; with speed 2 a full slide takes 0.5 s.
			tHideToShow=Mathf.Clamp(tHideToShow+Time.deltaTime*speedShowHide,0,1);
			Vector3 pos=tr.localPosition;
			pos.y=(ShowOffset-HideOffset)*curveShowHide.Evaluate(tHideToShow)+HideOffset;
			tr.localPosition=pos;
			if(tHideToShow>=1)
				_goToVisibleState(eVisibleState.Visible);
			break;
		case eVisibleState.Hidding:
			tHideToShow=Mathf.Clamp(tHideToShow-Time.deltaTime*speedShowHide,0,1);
			Vector3 pos2=tr.localPosition;
			pos2.y=(ShowOffset-HideOffset)*curveShowHide.Evaluate(tHideToShow)+HideOffset;
			tr.localPosition=pos2;
			if(tHideToShow<=0)
				_goToVisibleState(eVisibleState.Hidden);
			break;
		}
	}
	
	public void Blink(BlinkType _type)
	{
		// Ignored while fully hidden, and a request for the running type returns without
		// restarting it.
		if(visibleState==eVisibleState.Hidden)
			return;
		if(_type!=blinkType)
		{
			_onLeaveBlinkState(blinkType);
			bBlinking=false;
		}
		else
			return;
		if(!bBlinking)
		{
			_onLeaveBlinkState(blinkType);
			_onEnterBlinkState(_type);
			blinkType=_type;
			// Blink(None) leaves the bar not blinking.
			bBlinking=_type!=BlinkType.None;
			blinkTime=0;
		}
	}
	
	/// <summary>
	/// All three active types start from the empty support colour, turn the lights on and reset x
	/// to 0; None turns the lights off and also resets x.
	/// </summary>
	private void _onEnterBlinkState(BlinkType _type)
	{
		switch(_type)
		{
		case BlinkType.Full:
		case BlinkType.FullShake:
		case BlinkType.Added:
			SupportColor=supportEmptyColor;
			DeviceLeftLight.gameObject.SetActive(true);
			DeviceRightLight.gameObject.SetActive(true);
			DeviceLeftLight.color=SupportColor;
			DeviceRightLight.color=SupportColor;
			Vector3 pos=transform.localPosition;
			pos.x=0;
			transform.localPosition=pos;
			break;
		case BlinkType.None:
			DeviceLeftLight.gameObject.SetActive(false);
			DeviceRightLight.gameObject.SetActive(false);
			Vector3 pos2=transform.localPosition;
			pos2.x=0;
			transform.localPosition=pos2;
			break;
		}
		
		_updateFullInventoryBlink(0);
	}
	private void _onLeaveBlinkState(BlinkType _type)
	{
		// Ignores _type and restores the same resting look for every type.
		SupportColor=supportEmptyColor;
		DeviceLeftLight.gameObject.SetActive(false);
		DeviceRightLight.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// _dtFactor scales how far blinkTime advances, and 0 applies a frame without moving time.
	/// </summary>
	private void _updateFullInventoryBlink(float _dtFactor=1)
	{
		//update animation
		if(bBlinking)
		{
			switch(blinkType)
			{
			case BlinkType.Full:
				// The curve is sampled before blinkTime advances, so the first frame shows the
				// curve's start.
				float a0=supportEmptyToFullColorCurve.Evaluate(blinkTime);
				SupportColor=Color.Lerp(SupportEmptyColor,SupportFullColor,a0);
				blinkTime+=Time.deltaTime*SupportEmptyToFullColorCurveSpeed*_dtFactor;
				SupportColor=Color.Lerp(SupportEmptyColor,SupportFullColor,a0);
				Color lightColor=SupportColor;
				lightColor.a=a0;
				DeviceLeftLight.color=lightColor;
				DeviceRightLight.color=lightColor;
				// Ends once time passes the curve's last key, so the curve needs at least one key.
				if(blinkTime>supportEmptyToFullColorCurve.keys[supportEmptyToFullColorCurve.length-1].time)
				{
					//end blinking
					Blink(InventoryBar.BlinkType.None);
				}
				break;
			case BlinkType.FullShake:
				float a1=supportEmptyToFullColorCurve.Evaluate(blinkTime);
				SupportColor=Color.Lerp(SupportEmptyColor,SupportFullColor,a1);
				blinkTime+=Time.deltaTime*SupportEmptyToFullColorCurveSpeed*_dtFactor;
				SupportColor=Color.Lerp(SupportEmptyColor,SupportFullColor,a1);
				Color lightColor1=SupportColor;
				lightColor1.a=a1;
				DeviceLeftLight.color=lightColor1;
				DeviceRightLight.color=lightColor1;
				Vector3 pos=transform.localPosition;
				// The shake offset is sampled at the already advanced time; enter(None) puts x
				// back to 0.
				pos.x=CurveShakeFull.Evaluate(blinkTime);
				transform.localPosition=pos;
				if(blinkTime>supportEmptyToFullColorCurve.keys[supportEmptyToFullColorCurve.length-1].time)
				{
					//end blinking
					Blink(InventoryBar.BlinkType.None);
				}
				break;
			case BlinkType.Added:
				float a2=addItemColorCurve.Evaluate(blinkTime);
				blinkTime+=Time.deltaTime*AddItemColorCurveSpeed*_dtFactor;
				// The lights fade in white while the support alpha rises up to 0.15 above the
				// empty alpha, e.g. empty alpha 0.6 reaches 0.75 at a2=1.
				Color curColor=Color.white;
				curColor.a=a2;
				DeviceLeftLight.color=curColor;
				DeviceRightLight.color=curColor;
				SupportColor=SupportColor.a(Mathf.Lerp(SupportEmptyColor.a,SupportEmptyColor.a+0.15f,a2));
				if(blinkTime>addItemColorCurve.keys[addItemColorCurve.length-1].time)
				{
					//end blinking
					Blink(InventoryBar.BlinkType.None);
				}
				break;
			}
		}
	}
	
	protected void _buildMeshes()
	{
		//build the borders mesh
		float border=UsedBorderRatio;
		// E.g. width 4, height 1, heightDecoScale 1 and ratio 0.5 give a middle of -2..2 and caps
		// 0.5 wide, with the left one pivoted on its right edge and the right one pivoted on its
		// left edge.
		_buildMesh(ref meshMiddle,supportColor,new Vector2(width*.5f,heightDecoScale*height*.5f),new Vector2(width,height*heightDecoScale),
		           new Vector2(1,1),new Vector2(1,1),false);
		_buildMesh(ref meshBorderLeft,supportColor,new Vector2(height*border*heightDecoScale,heightDecoScale*height*.5f),
		           new Vector2(height*border*heightDecoScale,height*heightDecoScale),
		           new Vector2(1,1),new Vector2(1,1),false);
		_buildMesh(ref meshBorderRight,supportColor,new Vector2(0,heightDecoScale*height*.5f),
		           new Vector2(height*border*heightDecoScale,height*heightDecoScale),
		           new Vector2(1,1),new Vector2(1,1),false);
	}
	
	/// <summary>
	/// Builds or refills one quad whose pivot is measured from its top-left corner, e.g. size (4,1)
	/// and pivot (2,0.5) give corners (-2,0.5), (2,0.5), (-2,-0.5) and (2,-0.5). An existing mesh
	/// is reused; a new one is flagged DontSave.
	/// </summary>
	protected void _buildMesh(ref Mesh mesh,
	                          Color _color,
	                          Vector2 _pivot,
	                          Vector2 _size,
	                          Vector2 _uvScale,
	                          Vector2 _scale,
	                          bool _bInvertUv)
	{
		if(mesh==null)
		{
			mesh=new Mesh();
			mesh.hideFlags=HideFlags.DontSave;
		}
		Vector3[] vertices=new Vector3[4];
		vertices[0]=new  Vector3(-_pivot.x,+_pivot.y,0);
		vertices[1]=new  Vector3(_size.x-_pivot.x,+_pivot.y,0);
		vertices[2]=new  Vector3(-_pivot.x,-_size.y+_pivot.y,0);
		vertices[3]=new  Vector3(_size.x-_pivot.x,-_size.y+_pivot.y,0);
		// Scaling happens after the pivot offset, so the quad scales about its pivot.
		if(_scale.x!=1)
		{
			for(int i=0; i<4; i++)
				vertices[i].x*=_scale.x;
		}
		if(_scale.y!=1)
		{
			for(int i=0; i<4; i++)
				vertices[i].y*=_scale.y;
		}
		mesh.vertices=vertices;
		mesh.triangles=triangles;
		Vector2[] uvs=new Vector2[4];
		// The top row gets v=_uvScale.y and the bottom row v=0.
		uvs[0]=new Vector2(0,_uvScale.y);
		uvs[1]=new Vector2(_uvScale.x,_uvScale.y);
		uvs[2]=new Vector2(0,0);
		uvs[3]=new Vector2(_uvScale.x,0);
		// Swaps left and right, mirroring the texture horizontally.
		if(_bInvertUv)
		{
			Vector2 tmp=uvs[0];uvs[0]=uvs[1];uvs[1]=tmp;
			tmp=uvs[2];uvs[2]=uvs[3];uvs[3]=tmp;
		}
		mesh.uv=uvs;
		
		Vector3[] normals=new Vector3[4];
		normals[0]=new Vector3(0,0,-1);
		normals[1]=new Vector3(0,0,-1);
		normals[2]=new Vector3(0,0,-1);
		normals[3]=new Vector3(0,0,-1);
		mesh.normals=normals;
		
		for(int i=0;i<colors.Length;i++)
			colors[i]=_color;
		mesh.colors=colors;
		
		mesh.RecalculateBounds();
	}
	
	private void _setColor(ref Mesh _mesh,Color _color)
	{
		for(int i=0;i<_mesh.colors.Length;i++)
			colors[i]=_color;
		_mesh.colors=colors;
	}
	
	private void _onFullChanged()
	{
		_setMaterials();
	}
	
	private void _setMaterials()
	{
		// The full set is used only when BorderMaterialFull is assigned, and in that case both
		// caps share it.
		if(bFull&&BorderMaterialFull!=null)
		{
			borderMaterialLeft=BorderMaterialFull;
			borderMaterialRight=BorderMaterialFull;
			middleMaterial=MiddleMaterialFull;
		}
		else
		{
			borderMaterialLeft=BorderMaterial;
			// An unassigned right-cap material falls back to the shared border material.
			borderMaterialRight=BorderMaterialRightOrNil?BorderMaterialRightOrNil:BorderMaterial;
			middleMaterial=MiddleMaterial;
		}
	}
}
