/*
 * Declares two enums: a yes/no rating flag and leaderboard kinds, INVALID first.
 */
namespace xlast2c
{
    enum UsedForRating
    {
        YES,
        NO
    }

    enum eLeaderboardtypes
    {
        LEADERBOARD_TYPE_INVALID,
        LEADERBOARD_TYPE_PLAYER,
        LEADERBOARD_TYPE_CLAN
    }
}
