/*
 * Fills one leaderboard row. One label shows the standing and the name, shortened to 20 characters
 * at a word break. A second label shows the score, and both labels share one colour.
 */
using UnityEngine;
public class LeaderboardItem : MonoBehaviour
{
    public UILabel playerName;
    public UILabel score;

    public void UpdateNameAndScore(string standing, string name, string score)
    {
        string playerNameAndStanding = standing + "   " + TruncateAtWord(name, 20);
        Debug.Log(playerNameAndStanding + " " + score);
        playerName.text = playerNameAndStanding;
        this.score.text = score;
    }
    public void FillColor(Color color)
    {
        score.color = playerName.color = color;
    }

    private string TruncateAtWord(string value, int maxLength)
    {
        if (value == null || value.Trim().Length <= maxLength)
        { return value; }

        string endString = "...";

        char[] splitCharacters = { ' ', ',' };

        // Starts from the last space or comma. For example, "Alexander Bartholomew Smith" gives
        // 21, which is too long once the ellipsis is added, so the loop backs up to 9 and returns
        // "Alexander...".
        int trimmedLength = value.Trim().LastIndexOfAny(splitCharacters);

        // Check if the string is longer than the allowed amount

        // otherwise do nothing
        while (trimmedLength + endString.Length > maxLength)
        {

            trimmedLength = value.Substring(0, trimmedLength).Trim().LastIndexOfAny(splitCharacters);

        }

        if (trimmedLength > 0)
        {
            return value.Substring(0, trimmedLength) + endString;
        }
        else
        {
            // When no usable break remains, the name is cut hard to 17 characters and the ellipsis
            // is added.
            return value.Substring(0, (maxLength - endString.Length)) + endString;
        }
    }
}
