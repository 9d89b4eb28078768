using System;
using System.Collections.Generic;
using Algorithms;

// A* search of the psychobot's walk from a start cell to a target cell, in 4 directions,
// inside the screen that holds the start cell. Cells are global ids (li, co).
// Free cells, door items and fences can be crossed: a step costs 1, plus BtmGameplayTable's
// ItemPathFindCost onto a door item and FencePathFindCost onto a fence.
// A block the owner can enter may only end the path; any other actor is a wall.
public class BtmGridPathFinder
{
	private int m_height;
	private int m_width;

	private int[] m_cost;		// best cost found from the start, per local cell
	private int[] m_parent;		// cell before it on that path, -1 for none
	private bool[] m_closed;	// walls, and cells whose best cost is final
	private readonly List<int> m_path = new List<int>(); // local cells, start first
	private readonly PriorityQueue<int, int> m_open = new PriorityQueue<int, int>();

	private int m_startLi;
	private int m_startCo;
	private int m_targetLi;
	private int m_targetCo;

	// top-left global cell of the searched screen
	private int m_originLi;
	private int m_originCo;

	private HeuristicFormula m_formula = HeuristicFormula.Manhattan;

	public BtmGridPathFinder(int _height, int _width)
	{
		Resize(_height, _width);
	}

	public void Resize(int _height, int _width)
	{
		m_height = _height;
		m_width = _width;
		m_cost = new int[_height * _width];
		m_parent = new int[_height * _width];
		m_closed = new bool[_height * _width];
		m_path.Clear();
	}

	public void SetStart(int _li, int _co)
	{
		m_startLi = _li;
		m_startCo = _co;
	}

	public void SetTarget(int _li, int _co)
	{
		m_targetLi = _li;
		m_targetCo = _co;
	}

	// false when the last search went from this start to this target
	public bool DiffersFrom(int _startLi, int _startCo, int _targetLi, int _targetCo)
	{
		return _startLi != m_startLi || _startCo != m_startCo || _targetLi != m_targetLi || _targetCo != m_targetCo;
	}

	// number of cells of the path found, start and target included; 0 when there is none
	public int GetPathLen()
	{
		return m_path.Count;
	}

	public void GetPathPosition(int _index, out int _li, out int _co)
	{
		int cell = m_path[_index];
		_li = m_originLi + cell / m_width;
		_co = m_originCo + cell % m_width;
	}

	// Searches from the start to the target. With _bAvoidPath the cells of the tiles in _path are walls,
	// but for _startActor, the tile the search starts from.
	public void ComputePath(BtmLevel _level, int _height, int _width, bool _bAvoidPath, List<BtmMoveTile> _path, ActorBase _startActor, Psychobot _owner)
	{
		if (_height != m_height || _width != m_width)
		{
			Resize(_height, _width);
		}
		m_path.Clear();

		BtmGameplayTable table = BtmGameplayTable.Current;
		m_formula = table.PathFindHeuristicFormula;

		m_originLi = (m_startLi / m_height) * m_height;
		m_originCo = (m_startCo / m_width) * m_width;
		int start = _localCell(m_startLi, m_startCo);
		int target = _localCell(m_targetLi, m_targetCo);
		if (start < 0 || target < 0 || start == target)
		{
			return;
		}

		for (int i = 0; i < m_cost.Length; i++)
		{
			m_cost[i] = int.MaxValue;
			m_parent[i] = -1;
			m_closed[i] = false;
		}

		if (_bAvoidPath && _path != null)
		{
			for (int i = 0; i < _path.Count; i++)
			{
				BtmMoveTile tile = _path[i];
				int cell = _localCell(tile.GlobalCellIDy, tile.GlobalCellIDx);
				if (tile != _startActor && cell >= 0)
				{
					m_closed[cell] = true;
				}
			}
		}

		m_open.Clear();
		m_cost[start] = 0;
		m_closed[start] = false;
		m_open.Enqueue(start, _estimate(start));

		while (m_open.Count > 0)
		{
			int cell = m_open.Dequeue();
			if (m_closed[cell])
			{
				continue; // an older, costlier entry of a cell already done
			}
			m_closed[cell] = true;

			if (cell == target)
			{
				_buildPath(target);
				return;
			}

			int li = cell / m_width;
			int co = cell % m_width;
			for (int dir = 0; dir < 4; dir++)
			{
				int dli = (dir == 0) ? -1 : (dir == 1) ? 1 : 0;
				int dco = (dir == 2) ? -1 : (dir == 3) ? 1 : 0;
				int nli = li + dli;
				int nco = co + dco;
				if (nli < 0 || nli >= m_height || nco < 0 || nco >= m_width)
				{
					continue;
				}

				int next = nli * m_width + nco;
				if (m_closed[next])
				{
					continue;
				}

				int stepCost;
				if (!_canStep(_level, table, _owner, m_originLi + nli, m_originCo + nco, dco, dli, next == target, out stepCost))
				{
					continue;
				}

				int cost = m_cost[cell] + stepCost;
				if (cost < m_cost[next])
				{
					m_cost[next] = cost;
					m_parent[next] = cell;
					m_open.Enqueue(next, cost + _estimate(next));
				}
			}
		}
	}

	// cost of stepping onto a cell moving by (dirx, diry), false when it cannot be stepped on
	private bool _canStep(BtmLevel _level, BtmGameplayTable _table, Psychobot _owner, int _li, int _co, int _dirx, int _diry, bool _bTarget, out int _cost)
	{
		_cost = 1;

		ActorBase actor = _level.GetActorAt(BtmLayer.eBtmLayerType.BLT_Physics, _li, _co);
		if (actor == null)
		{
			actor = _level.GetPlayerAt(_li, _co);
		}
		if (actor == null)
		{
			return true;
		}

		if (actor.ID == BtmBlockPalette.DoorItemID)
		{
			_cost += _table.ItemPathFindCost;
			return true;
		}
		if (actor.ID == BtmBlockPalette.FenceItemID)
		{
			_cost += _table.FencePathFindCost;
			return true;
		}

		return _bTarget && actor.IsActorCanEnter(_owner, ActorBase.DirIdFromDirxDiry(_dirx, _diry));
	}

	private int _estimate(int _cell)
	{
		int li = m_originLi + _cell / m_width;
		int co = m_originCo + _cell % m_width;
		switch (m_formula)
		{
			case HeuristicFormula.Manhattan:
			default:
				return Math.Abs(m_targetLi - li) + Math.Abs(m_targetCo - co);
		}
	}

	// local cell of a global cell, -1 when it is outside the searched screen
	private int _localCell(int _li, int _co)
	{
		int li = _li - m_originLi;
		int co = _co - m_originCo;
		if (li < 0 || li >= m_height || co < 0 || co >= m_width)
		{
			return -1;
		}
		return li * m_width + co;
	}

	private void _buildPath(int _target)
	{
		for (int cell = _target; cell != -1; cell = m_parent[cell])
		{
			m_path.Add(cell);
		}
		m_path.Reverse();
	}
}
