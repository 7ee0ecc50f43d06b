using System.Collections.Generic;
using System.Windows.Forms;
using App.Resources;
using SolsaTec.DAO;
using SolsaTec.Helpers;
using SyvoNor.Utils;

namespace SolsaTec.GUI.MainFormControl
{
    /// <summary>
    /// Lists what the search bar found (or "searching" while it works) and keeps the queries the
    /// user ran; a double click opens the found item in its folder.
    /// </summary>
    public class SearchResultPanel : UserControl
    {
        private readonly ListBox resultList;
        private readonly List<string> searchHistory = new List<string>();

        public SearchResultPanel()
        {
            resultList = new ListBox { Dock = DockStyle.Fill, BorderStyle = BorderStyle.None };
            resultList.DoubleClick += OnResultDoubleClick;
            Controls.Add(resultList);
        }

        public void NotifyBeginSearch()
        {
            resultList.Items.Clear();
            resultList.Items.Add(LocalizedResources.EXECUTING_PLEASE_WAIT);
        }

        public void UpdateResult(SearchBar.SearchTaskInfo taskInfo)
        {
            resultList.BeginUpdate();
            resultList.Items.Clear();
            foreach (var result in taskInfo.Result)
            {
                resultList.Items.Add(new ResultItem(result));
            }
            resultList.EndUpdate();
        }

        public void AddSearchHistory(string query)
        {
            searchHistory.Remove(query);
            searchHistory.Insert(0, query);
        }

        private void OnResultDoubleClick(object sender, System.EventArgs e)
        {
            var item = resultList.SelectedItem as ResultItem;
            if (item == null)
            {
                return;
            }
            var absPath = item.Result.NsPath.ToAbsolutePath();
            if (item.Result.IsDir)
            {
                ShellHelper.OpenFolderInExplorer(absPath);
            }
            else
            {
                ShellHelper.OpenFileInExplorer(absPath);
            }
        }

        private sealed class ResultItem
        {
            public readonly RenleniaObjectDAO.SearchResult Result;

            public ResultItem(RenleniaObjectDAO.SearchResult result)
            {
                Result = result;
            }

            public override string ToString()
            {
                return Result.NsPath.ToString();
            }
        }
    }
}
