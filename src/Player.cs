using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// One row of the players table: this device's player, another person, or an AI opponent that
/// plays its own AICards.
/// </summary>
public class Player : MonoBehaviour
{
    public string playfabID;
    public string playerName;
    public PlayerType playerType;
    public int selectedCardsCount;
    public int totalBingos;
    /// <summary>Standing among the winners; stays above any maxWinners until this player wins.</summary>
    public int earnedRank = int.MaxValue;
    public AIPlayerCards aiPlayerCards;

    public UILabel nameLabel;
    public UILabel cardsCountLabel;
    public UILabel standingLabel;
    public UIProgressBar progressBar;

    List<AICard> aiCards;
    bool reportedBingo;

    void Awake()
    {
        aiCards = new List<AICard>();
    }

    void Start()
    {
        // An AI opponent made from the leaderboard gets random cards here, before the master
        // shares them with ShareCreatedAICardsToAll a second later.
        if (playerType == PlayerType.AI && aiCards.Count == 0)
        {
            AICardData[] data = new AICardData[UnityEngine.Random.Range(1, 5)];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = AddAICard().CreateAICard();
            }
            aiPlayerCards = new AIPlayerCards(playfabID, data);
            UpdateCardsCount(data.Length);
        }
    }

    AICard AddAICard()
    {
        AICard card = gameObject.AddComponent<AICard>();
        card.aiPlayer = this;
        aiCards.Add(card);
        return card;
    }

    public void GetOpponentsNameAndFacebookIDFromPlayFab(string playFabID)
    {
        GetPlayerCombinedInfoRequest request = new GetPlayerCombinedInfoRequest()
        {
            PlayFabId = playFabID,
            InfoRequestParameters = new GetPlayerCombinedInfoRequestParams() { GetUserAccountInfo = true }
        };
        PlayFabClientAPI.GetPlayerCombinedInfo(request, (result) =>
        {
            if (this == null)
            {
                return;
            }
            string displayName = result.InfoResultPayload.AccountInfo.TitleInfo.DisplayName;
            playerName = string.IsNullOrEmpty(displayName) ? playFabID : displayName;
            nameLabel.text = playerName;
        }, (error) =>
        {
            Debug.Log("GetOpponentsNameAndFacebookIDFromPlayFab error " + error.ErrorMessage);
        }, null, null);
    }

    public void UpdateCardsCount(int count)
    {
        selectedCardsCount = count;
        cardsCountLabel.text = string.Format("{0}{1}", count, count == 1 ? " Card" : " Cards");
    }

    public void UpdateStandingUI(int standing)
    {
        earnedRank = standing;
        standingLabel.text = standing + standing.ToOrdinal();
    }

    public void CreateCardsInOtherPlayersGame(AICardData[] cards)
    {
        for (int i = 0; i < cards.Length; i++)
        {
            AddAICard().CreateAICard(cards[i]);
        }
        aiPlayerCards = new AIPlayerCards(playfabID, cards);
        UpdateCardsCount(cards.Length);
    }

    /// <summary>
    /// Shows the best pattern progress of this player's cards (0 to 5 marked) and reports its
    /// first bingo: online the master tells everyone, offline it goes straight to ReportWin.
    /// </summary>
    public void UpdateProgressBar()
    {
        int best = 0;
        bool bingo = false;
        for (int i = 0; i < aiCards.Count; i++)
        {
            BingoType type;
            best = Mathf.Max(best, aiCards[i].BingoProgress(out type));
            bingo |= aiCards[i].isBingo();
        }
        progressBar.value = best / 5f;

        if (!bingo || reportedBingo)
        {
            return;
        }
        if (!GameManager.instance.onlineMultiplayerEnabled)
        {
            reportedBingo = true;
            GameManager.instance.ReportWin(this);
        }
        else if (PhotonManager.instance.isMasterClient)
        {
            reportedBingo = true;
            PhotonManager.instance.ReportALLAboutPlayerBingo(playfabID, UnityEngine.Random.Range(0.5f, 2f));
        }
    }
}
