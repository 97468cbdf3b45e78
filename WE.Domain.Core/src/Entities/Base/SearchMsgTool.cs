namespace WE.Domain.Core.Entities.Base
{
    /// <summary>
    /// Поля поиска в таблицах (значения SearchTableDto.search_param).
    /// </summary>
    public static class SearchMsgTool
    {
        public const int SEARCH_ALL_FIELD = 0;
        public const int SEARCH_BY_NUM_FIELD = 1;
        public const int SEARCH_BY_NAME_FIELD = 2;
        public const int SEARCH_BY_UHC_FIELD = 3;
    }
}
