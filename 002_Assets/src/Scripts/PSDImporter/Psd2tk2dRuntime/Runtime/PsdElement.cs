using System;
using System.Collections.Generic;
using UnityEngine;


	/// <summary>
	/// Psdファイルを示すインスタンス
	/// </summary>
	public class PsdLayout : BaseScriptableObject
	{
		/// <summary>
		/// Psdファイル全体のピクセルサイズ
		/// </summary>
		public Rect rect;
		/// <summary>
		/// Top-level layers and groups of the file.
		/// </summary>
		public PsdElementList elements;
	}

	/// <summary>
	/// レイヤーもしくはグループを示すインスタンス
	/// </summary>
	public abstract class PsdElement {
		/// <summary>
		/// 名前
		/// </summary>
		public string name;
		/// <summary>
		/// 順序
		/// </summary>
		public int index;
		/// <summary>
		/// 重ね順
		/// </summary>
		public int depth;
	}

	/// <summary>
	/// レイヤーを示すインスタンス
	/// </summary>
	/// <remarks>UnityのViewレンダリングの解説： http://docs.unity3d.com/Documentation/Manual/SL-RenderPipeline.html</remarks>
	[Serializable]
	public class PsdLayer : PsdElement {
		/// <summary>
		/// 実体のあるテクスチャ
		/// </summary>
		public Texture2D texture;
		public Material material;
		
		/// <summary>
		/// レイヤーのピクセルサイズ
		/// </summary>
		public Rect rect;
		
		/// <summary>
		/// レイヤーの透明表現部分の有無
		/// </summary>
		public bool hasAlpha;
		
		public int tk2dIndex = -1;
	}

	/// <summary>
	/// レイヤーグループを示すインスタンス
	/// </summary>
	[Serializable]
	public class PsdLayerGroup : PsdElement {
		/// <summary>
		/// 直下のレイヤーのリスト
		/// </summary>
		public PsdElementList elements;
		
		/// <summary>
		/// Creates an empty child list; call before adding children.
		/// </summary>
		public void init() {
			elements = new PsdElementList();
			elements.init();
		}
	}

	[Serializable]
	public class PsdElementList {
		/// <summary>
		/// 直下のレイヤーのリスト
		/// </summary>
		public List<PsdLayer> layers;
		
		/// <summary>
		/// 直下のグループのリスト
		/// </summary>
		public List<PsdLayerGroup> groups;
		
		/// <summary>
		/// 親のグループ
		/// </summary>
		public PsdElementList parent { get; set; }
		
		/// <summary>
		/// layers and groups stay null until this runs.
		/// </summary>
		public void init() {
			layers = new List<PsdLayer>();
			groups = new List<PsdLayerGroup>();
		}

		public void addLayer(PsdLayer _element) {
			// my new index is the end of the full list
			_element.index = layers.Count + groups.Count;
			layers.Add(_element);
		}

		public void addGroup(PsdLayerGroup _element) {
			// my new index is the end of the full list
			_element.index = layers.Count + groups.Count;
			groups.Add(_element);
		}

		/// <summary>
		/// After clearing, the next added element starts again at index 0.
		/// </summary>
		public void clear() {
			layers.Clear();
			groups.Clear();
		}
	}
