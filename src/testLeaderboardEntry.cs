/// <summary>
/// One row of the placeholder leaderboard tables that both leaderboard classes fill in place.
/// </summary>
public struct testLeaderboardEntry
{
    public string username;
    public int rank;
    public int position;
    public int highscore;
}
