/// <summary>
/// Holds a leaderboard paging window: where to start and how many entries.
/// </summary>
public class LeaderboardRequestContext
{
    public int Offset;
    public int Count;
}
