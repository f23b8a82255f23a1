namespace TWS_Interface.Views.Search
{
    /// <summary>
    /// Search bar: feedback of a directory search.
    /// </summary>
    public interface ISearchBarView
    {
        /// <summary>
        /// isResult true: results are shown; false: none; null leaves the result state unchanged.
        /// </summary>
        void DisplaySearchInfo(string infoResult, bool? isResult);

        void SearchTextEmpty();
    }
}
