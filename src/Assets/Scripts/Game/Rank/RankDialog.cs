/*
 * Shows a ranking window. OnInit builds it once from the UI package's RankDialog view and wires
 * the close button to Hide. Each OnShown then starts a BmobUtils.Query coroutine on the shared
 * Timers object, and its callback refills the list with one rank, name and score item per returned
 * row.
 */
using System.Collections.Generic;
using engine.utils.bmob.utils;
using FairyGUI;

namespace Assets.Scripts.Game.Rank
{
    /// <summary>
    /// The in-game ranking: the GameScore rows by score, highest first, asked again each time it is shown.
    /// </summary>
    public class RankDialog : Window
    {
        private GList _rankList;

        protected override void OnInit()
        {
            contentPane = UIPackage.CreateObject("UI", "RankDialog").asCom;
            _rankList = contentPane.GetChild("rankList").asList;
            contentPane.GetChild("closeBtn").onClick.Add(Hide);
        }

        protected override void OnShown()
        {
            Timers.inst.StartCoroutine(BmobUtils.Query("GameScore", "score", 50, (rows) =>
            {
                // The old items go back to the pool first, so showing the window again reuses them
                // instead of piling up more rows.
                _rankList.RemoveChildrenToPool();
                for (int i = 0; i < rows.Count; i++)
                {
                    var item = _rankList.AddItemFromPool(UIPackage.GetItemURL("UI", "RankItem")).asCom;
                    // The rank is the row's position in the returned order, counted from 1.
                    item.GetChild("rank").text = (i + 1) + string.Empty;
                    item.GetChild("name").text = rows[i].GetValueOrDefault("username") + string.Empty;
                    item.GetChild("score").text = rows[i].GetValueOrDefault("score") + string.Empty;
                }
            }));
        }
    }
}
