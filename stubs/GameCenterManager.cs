// Stand-in for Game Center, a sign-in service that can't be had here: no login ever succeeds.
using UnityEngine;

public class GameCenterManager
{
    static readonly GameCenterManager instance = new GameCenterManager();

    public bool isLoginSuccess => false;

    public static GameCenterManager GetInstance() => instance;

    public void Start() => Debug.Log("Game Center: no login is possible here");

    public void ReportScore(string board, int score) => Debug.Log("Game Center: report " + score + " to " + board);

    public void ShowLeaderboard() => Debug.Log("Game Center: show leaderboard");
}
