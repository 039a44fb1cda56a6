/*
 * One tappable number on a Card, kept in step with the card's myCells slot given by myIndex. Start
 * parses the number from the label Card.Init wrote, finds its slot and turns slot 12 into a
 * SingleDaub wild card. OnCellTap toggles the daub, but the slot becomes -1 only if GameManager
 * reports the number as drawn. The first such daub grants stars, XP and any booster effect.
 * SetWildCard marks boosters, which keeps them out of Card's random booster pick.
 */
using UnityEngine;

public class CardCell : MonoBehaviour
{
    [HideInInspector]
    public Card card;
    public UILabel ballNumberLabel;
    public UI2DSprite selectedSprite;
    public Color textBaseColor;
    public Color textPressedColor;
    public UILabel xpText;

    public GameObject cellSelectionParticle;

    public int ballnumber;

    /// <summary>
    /// A cell can be ticked for an undrawn number while its slot still holds the number.
    /// </summary>
    public bool ticked;
    /// <summary>
    /// True for any booster type but NONE; GetRandomUnusedCell skips such cells.
    /// </summary>
    public bool hasBooster;
    [HideInInspector]
    public bool isWildCard;
    public UI2DSprite wildCardSprite;
    [HideInInspector]
    public bool gotWildCardCoinReward;
    /// <summary>
    /// Slot in card.myCells (i + 5*range), not the position in card.cells.
    /// </summary>
    public int myIndex;
    /// <summary>
    /// Written back into the slot when the cell is un-daubed.
    /// </summary>
    public int cellValue;

    /// <summary>
    /// Makes the star, XP and booster effects fire once per cell, even if the cell is un-daubed and
    /// daubed again.
    /// </summary>
    bool didEffectWildCard;
    WildCardType wildCardType;

    void Start()
    {
        ticked = false;
        hasBooster = false;
        xpText.transform.localScale = Vector3.zero;
        didEffectWildCard = false;
        wildCardSprite.gameObject.SetActive(false);
        // Must come before SetWildCard below, which empties the label for daub wild cards.
        ballnumber = int.Parse(ballNumberLabel.text);
        gameObject.GetComponent<UIButton>().tweenTarget = null;
        selectedSprite.gameObject.SetActive(false);
        myIndex = FindMyLocation();
        // Slot 12 holds the third pick from 31–45 and starts daubed, so IsBingo counts it without
        // a tap.
        if (myIndex == 12)
        {
            SetWildCard(WildCardType.SingleDaub);
        }
    }

    /// <summary>
    /// Daub types mark the cell ticked and wild and set its slot to -1. InstantWin and CoinReward
    /// only attach a sprite and act later, when the cell is daubed on a drawn number. A ticked cell
    /// is logged as an error, but processing continues.
    /// </summary>
    public void SetWildCard(WildCardType type, bool animateWildCard = false)
    {
        Debug.Log("Setting " + myIndex + " as wild card  type " + type + " ticked " + ticked + " ballNumberLabel.text  " + ballNumberLabel.text);
        if (ticked)
        {
            Debug.LogError("Error Reached Ticked Card");
        }
        wildCardType = type;

        switch (type)
        {
            case WildCardType.InstantWin:
                break;
            case WildCardType.SingleDaub:
            case WildCardType.DoubleDaub:
                isWildCard = true;
                ticked = true;
                card.myCells[myIndex] = -1;
                break;
            case WildCardType.DoublePayout:
                break;

            case WildCardType.CoinReward:
                break;

            default:
                break;
        }

        if (type != WildCardType.NONE)
        {
            hasBooster = true;
        }
        selectedSprite.gameObject.SetActive(false);

        if (type != WildCardType.DoublePayout)
        {
            wildCardSprite.sprite2D = GameManager.instance.GetWildCardCellSprite();
            wildCardSprite.gameObject.SetActive(true);
        }

        // The sprite flies from the world position of GameManager's useWildCardSprite to this cell
        // and pops to 1.2 and back. Daub types then clear the number; other types stay half
        // transparent, one depth below the label.
        if (animateWildCard && type != WildCardType.DoublePayout)
        {
            SoundManager.instance.PlayOneShot(AudioClips.StarDaub);
            wildCardSprite.transform.position = Game.GetWorldPosOfTransform(GameManager.instance.uiCamera, GameManager.instance.useWildCardSprite.transform);
            wildCardSprite.transform.positionTo(.5f, transform.TransformPoint(Vector3.zero)).setOnCompleteHandler(a =>
            {
                wildCardSprite.transform.scaleTo(.2f, new Vector3(1.2f, 1.2f, 1)).setOnCompleteHandler(b =>
                {
                    wildCardSprite.transform.scaleTo(.2f, Vector3.one);
                    if (wildCardType == WildCardType.SingleDaub || wildCardType == WildCardType.DoubleDaub)
                    {
                        ballNumberLabel.text = string.Empty;
                    }
                    else
                    {
                        wildCardSprite.alpha = .5f;
                        wildCardSprite.depth = ballNumberLabel.depth - 1;

                    }
                });
            });
        }
        else
        {
            wildCardSprite.transform.localPosition = Vector3.zero;
            // Daub wild cards keep isWildCard true, so OnCellTap never parses their emptied label.
            if (isWildCard)
            {
                ballNumberLabel.text = string.Empty;
            }
        }
    }
    public void GiveRandomInstantWin()
    {
    }
    public void GiveRandomCoinReward()
    {

    }
    public void GiveRandoublePayout()
    {

    }
    /// <summary>
    /// Numbers index spawnedBalls from zero, so number 37 checks spawnedBalls[36]. An undrawn
    /// number still shows as ticked but leaves its slot unchanged, so IsBingo ignores it. Daub wild
    /// cards fall through both branches and only play the sound.
    /// </summary>
    public void OnCellTap()
    {
        SoundManager.instance.PlayOneShot(AudioClips.Ball_Draw);
        if (ticked == false && isWildCard == false)
        {
            
            cellSelectionParticle.SetActive(true);
            cellSelectionParticle.GetComponent<ParticleSystem>().Play();
            ticked = true;
            int b = int.Parse(ballNumberLabel.text);
            TweenScale.Begin(this.gameObject, 0.1f, new Vector3(1.5f, 1.5f, 0)).SetOnFinished(() =>
            {
                TweenScale.Begin(this.gameObject, 0.1f, new Vector3(1f, 1f, 1f));
            });
            if (GameManager.instance.spawnedBalls[b - 1] == true)
            {
                card.myCells[myIndex] = -1;
                ticked = true;
                if (didEffectWildCard == false)
                {
                    GameManager.instance.HandleStars();
                    didEffectWildCard = true;
                    GiveXP();
                    SoundManager.instance.PlayOneShot(AudioClips.BingoNumberXP, .2f);
                    if (wildCardType != WildCardType.NONE)
                    {
                        wildCardSprite.gameObject.SetActive(false);
                        // InstantWin claims bingo at once through Card.SetBingo; CoinReward flags
                        // this cell and the card for the +25 payout in SetBingo.
                        switch (wildCardType)
                        {
                            case WildCardType.InstantWin:
                                card.SetBingo();
                                break;
                            case WildCardType.DoublePayout:

                                break;
                            case WildCardType.CoinReward:
                                gotWildCardCoinReward = true;
                                card.canClaimWildCardCoinReward = true;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            ballNumberLabel.color = textPressedColor;
            gameObject.GetComponent<UIButton>().tweenTarget = null;
            selectedSprite.gameObject.SetActive(true);
            selectedSprite.alpha = 0f;
            TweenAlpha.Begin(selectedSprite.gameObject, 1f, 1f);
        }
        else if (isWildCard == false)
        {
            ticked = false;
            card.myCells[myIndex] = cellValue;
            cellSelectionParticle.SetActive(false);
            selectedSprite.gameObject.SetActive(false);
            ballNumberLabel.color = textBaseColor;
        }
    }
    /// <summary>
    /// Shows +N XP, where N is the local player's selected card count. It flies the label to the XP
    /// bar star and only then sends the same amount through UpdatePlayerXP.
    /// </summary>
    void GiveXP()
    {
        xpText.text = "+" + GameManager.instance.localPlayer.selectedCardsCount + "XP";
        xpText.transform.scaleTo(.5f, 1f, true);
        xpText.transform.positionTo(.5f, new Vector3(0f, .2f, 0f), true).setOnCompleteHandler((a) =>
        {
            xpText.transform.positionTo(.8f, GameManager.instance.xpBarStar.transform.position).setOnCompleteHandler((b) =>
            {
                SoundManager.instance.PlayOneShot(AudioClips.StarEarned);
                xpText.transform.scaleTo(.3f, 0f);
                PlayFabManager.instance.UpdatePlayerXP(GameManager.instance.localPlayer.selectedCardsCount, true);
            });
        });



    }


    /// <summary>
    /// Scans only the five slots of the number's range. 37 maps to range 2, so slots 10–14 are
    /// checked and a match at myCells[13] returns 13. Returns 0 when nothing matches.
    /// </summary>
    public int FindMyLocation()
    {
        int row = RangeFinder(ballnumber);

        for (int i = 0; i < 5; i++)
        {
            if (card.myCells[i + (5 * row)] == ballnumber)
            {
                return i + (5 * row);
            }
        }
        return 0;
    }

    /// <summary>
    /// Maps 1–15 to 0, 16–30 to 1, 31–45 to 2 and 46–60 to 3. Anything else, including 61–75, zero
    /// and negatives, maps to 4.
    /// </summary>
    int RangeFinder(int index)
    {
        if (index > 0 && index <= 15)
        {
            return 0;
        }
        else if (index > 1 && index <= 30)
        {
            return 1;
        }
        else if (index > 30 && index <= 45)
        {
            return 2;
        }
        else if (index > 45 && index <= 60)
        {
            return 3;
        }
        else
        {
            return 4;
        }
    }

}
