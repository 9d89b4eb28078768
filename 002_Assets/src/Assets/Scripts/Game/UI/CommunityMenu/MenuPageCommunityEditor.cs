/// <summary>
/// Community page listing levels through UILevelList, with refresh, paging and return controls and
/// nine items per page by default.
/// </summary>
public class MenuPageCommunityEditor : CommunityMenuPage {
    public UILevelList levelList;
    public UIButton buttonRefresh;
    public UILabel labelPageCount;
    public UIButton buttonPreviousPage;
    public UIButton buttonNextPage;
    public UIButton buttonReturn;

    public int itemsPerPage = 9;
}
