namespace Algorithms
{
	// How the grid path search estimates the cost left to the target (BtmGameplayTable.PathFindHeuristicFormula).
	public enum HeuristicFormula
	{
		Manhattan = 1,	// |dli| + |dco|: exact on a free grid walked in 4 directions
	}
}
