/*
 * Builds and judges one bingo card. Init passes five pools of fifteen numbers (1–15 up to 61–75)
 * through Shuffle, takes the first five of each into the 25-slot myCells array and spawns a
 * CardCell for each number. A cell writes -1 into its slot when it is daubed. BingoChecker runs
 * IsBingo over myCells and then either calls SetBingo, which reports the win to GameManager, or
 * shows the bad-bingo panel with a countdown. RetryCard undoes that panel state.
 * GiveRandomWildCard puts boosters on random untouched cells or, for DoublePayout, sets a global
 * flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public class Card : MonoBehaviour
{

    public GameObject gridObject;
    public GameObject cellPrefab;
    public GameObject badBingo;
    public GameObject goodBingo;
    public GameObject bingoButton;
    public GameObject badBingoOkayButton;
    public UILabel badBingoStatusText;

    [HideInInspector]
    public int boardIndex;
    [HideInInspector]
    public int[] range1;//15
    [HideInInspector]
    public int[] range2;//15
    [HideInInspector]
    public int[] range3;//15
    [HideInInspector]
    public int[] range4;//15
    [HideInInspector]
    public int[] range5;//15
    /// <summary>
    /// Slot i + 5*k holds the i-th pick from range k+1, so slots 0–4 come from 1–15 and slots 20–24
    /// from 61–75. A slot turns -1 when its cell is daubed on a drawn number or by a daub wild
    /// card. IsBingo reads only these values.
    /// </summary>
    public int[] myCells;
    [HideInInspector]
    public UI2DSprite[] refToCellBackGround;//25
    [HideInInspector]
    public UILabel[] refToCellLabel;
    /// <summary>
    /// Set by a CardCell when a CoinReward booster is daubed on a drawn number; SetBingo checks it
    /// before adding the coin payout.
    /// </summary>
    [HideInInspector]
    public bool canClaimWildCardCoinReward;

    Transform oldParent;

    /// <summary>
    /// Must finish before the spawned cells' Start runs, because each CardCell parses its label and
    /// looks up its own slot in myCells. The cells list starts empty and this appends 25 entries.
    /// </summary>
    public void Init()
    {
        myCells = new int[25];
        refToCellBackGround = new UI2DSprite[25];
        refToCellLabel = new UILabel[25];
        oldParent = this.transform.parent;

        // Each pool holds fifteen consecutive numbers, for example range3 is 31..45. Only the
        // first five of each pool reach the card.
        range1 = new int[15]; range2 = new int[15]; range3 = new int[15]; range4 = new int[15]; range5 = new int[15];
        for (int i = 0; i < 15; i++)
        {
            range1[i] = i + 1;
            range2[i] = 15 + i + 1;
            range3[i] = 30 + i + 1;
            range4[i] = 45 + i + 1;
            range5[i] = 60 + i + 1;
        }
        range1.Shuffle();
        range2.Shuffle();
        range3.Shuffle();
        range4.Shuffle();
        range5.Shuffle();
        // Cells are created interleaved: for each position i, one cell from each range in turn. So
        // a number lands at cells index 5*i + k but at myCells slot i + 5*k. For example, range2's
        // first pick is cells[1] but myCells[5].
        for (int i = 0; i < 5; i++)
        {
            GameObject g = NGUITools.AddChild(gridObject, cellPrefab);
            g.GetComponentInChildren<UILabel>().text = string.Empty + range1[i];
            myCells[i] = range1[i];
            refToCellBackGround[i] = g.GetComponent<UI2DSprite>();
            refToCellLabel[i] = g.GetComponentInChildren<UILabel>();
            g.SetActive(true);
            g.name = "Cell_" + range1[i];
            g.GetComponent<CardCell>().card = this;
            g.GetComponent<CardCell>().cellValue = range1[i];
            cells.Add(g.GetComponent<CardCell>());
            
            g = NGUITools.AddChild(gridObject, cellPrefab);
            g.GetComponentInChildren<UILabel>().text = string.Empty + range2[i];
            myCells[i + 5] = range2[i];
            refToCellBackGround[i + 5] = g.GetComponent<UI2DSprite>();
            refToCellLabel[i + 5] = g.GetComponentInChildren<UILabel>();
            g.SetActive(true);
            g.name = "Cell_" + range2[i];
            g.GetComponent<CardCell>().card = this;
            g.GetComponent<CardCell>().cellValue = range2[i];
            cells.Add(g.GetComponent<CardCell>());
            g = NGUITools.AddChild(gridObject, cellPrefab);
            g.GetComponentInChildren<UILabel>().text = string.Empty + range3[i];
            myCells[i + 10] = range3[i];
            refToCellBackGround[i + 10] = g.GetComponent<UI2DSprite>();
            refToCellLabel[i + 10] = g.GetComponentInChildren<UILabel>();
            g.SetActive(true);
            g.name = "Cell_" + range3[i];
            g.GetComponent<CardCell>().card = this;
            g.GetComponent<CardCell>().cellValue = range3[i];
            cells.Add(g.GetComponent<CardCell>());
            g = NGUITools.AddChild(gridObject, cellPrefab);
            g.GetComponentInChildren<UILabel>().text = string.Empty + range4[i];
            myCells[i + 15] = range4[i];
            refToCellBackGround[i + 15] = g.GetComponent<UI2DSprite>();
            refToCellLabel[i + 15] = g.GetComponentInChildren<UILabel>();
            g.SetActive(true);
            g.name = "Cell_" + range4[i];
            g.GetComponent<CardCell>().card = this;
            g.GetComponent<CardCell>().cellValue = range4[i];
            cells.Add(g.GetComponent<CardCell>());
            g = NGUITools.AddChild(gridObject, cellPrefab);
            g.GetComponentInChildren<UILabel>().text = string.Empty + range5[i];
            myCells[i + 20] = range5[i];
            refToCellBackGround[i + 20] = g.GetComponent<UI2DSprite>();
            refToCellLabel[i + 20] = g.GetComponentInChildren<UILabel>();
            g.SetActive(true);
            g.name = "Cell_" + range5[i];
            g.GetComponent<CardCell>().card = this;
            g.GetComponent<CardCell>().cellValue = range5[i];
            cells.Add(g.GetComponent<CardCell>());
        }
        gridObject.GetComponent<UIGrid>().enabled = true;
        badBingo.SetActive(false);
        goodBingo.SetActive(false);
        wildCardTextLabel.gameObject.SetActive(false);
    }

    public void RetryCard()
    {
        badBingo.SetActive(false);
        gridObject.SetActive(true);
        bingoButton.SetActive(true);
    }

    /// <summary>
    /// A failed claim hides the grid and bingo button and clears PlayerBingoComplete. It then
    /// starts the penalty countdown by name, so that string must match the coroutine's method name.
    /// </summary>
    public void BingoChecker()
    {
        if (IsBingo())
        {
            SetBingo();
        }
        else
        {

            SoundManager.instance.PlayOneShot(AudioClips.BadBingo);
            Debug.Log("Its not Bingo");
            badBingoOkayButton.SetActive(false);
            gridObject.SetActive(false);
            badBingo.SetActive(true);
            bingoButton.SetActive(false);
            GameManager.instance.PlayerBingoComplete = false;
            StartCoroutine("ShowBadBingoOkayButton");
        }
    }

    /// <summary>
    /// Also called directly by a CardCell whose InstantWin booster is daubed, so no IsBingo check
    /// happens on that path. The +25 coin payout needs both the card flag and some cell's
    /// gotWildCardCoinReward.
    /// </summary>
    public void SetBingo()
    {
        if (canClaimWildCardCoinReward && anyCellGotCoinWildCard())
        {
            Game.WildCardCoinPayout += 25;
        }
        Debug.Log("Its Bingo");
        gridObject.SetActive(false);
        goodBingo.SetActive(true);
        bingoButton.SetActive(false);
        SoundManager.instance.PlayOneShot(AudioClips.Bingo);
        GameManager.instance.PlayerReportWin();
        GameManager.instance.PlayerBingoComplete = true;
    }

    /// <summary>
    /// Counts down 5 to 1 in one-second steps, with a tap sound on each. The OK button appears at
    /// 1, about four seconds in, and half a second later the text switches to the continue prompt.
    /// </summary>
    IEnumerator ShowBadBingoOkayButton()
    {
        badBingoStatusText.text = "Bad Bingo penalty ends in " + 5;
        SoundManager.instance.PlayOneShot(AudioClips.Button_Tap);
        yield return new WaitForSeconds(1f);
        badBingoStatusText.text = "Bad Bingo penalty ends in " + 4;
        SoundManager.instance.PlayOneShot(AudioClips.Button_Tap);
        yield return new WaitForSeconds(1f);
        badBingoStatusText.text = "Bad Bingo penalty ends in " + 3;
        SoundManager.instance.PlayOneShot(AudioClips.Button_Tap);
        yield return new WaitForSeconds(1f);
        badBingoStatusText.text = "Bad Bingo penalty ends in " + 2;
        SoundManager.instance.PlayOneShot(AudioClips.Button_Tap);
        yield return new WaitForSeconds(1f);
        badBingoStatusText.text = "Bad Bingo penalty ends in " + 1;
        badBingoOkayButton.SetActive(true);
        SoundManager.instance.PlayOneShot(AudioClips.Button_Tap);
        yield return new WaitForSeconds(.5f);
        badBingoStatusText.text = "Tap on OK button to continue";
    }

    /// <summary>
    /// Any type but DoublePayout goes onto one random cell that is neither ticked nor boosted, with
    /// the fly-in animation; if no such cell exists, nothing is placed. DoublePayout touches no
    /// cell: it sets the Game flag and pops the type name on wildCardTextLabel, growing it to
    /// double size, then shrinking it to zero and hiding it.
    /// </summary>
    public void GiveRandomWildCard(WildCardType type)
    {
        Debug.Log("GiveRandomWildCard " + type);
        if (type != WildCardType.DoublePayout)
        {
            int random = GetRandomUnusedCell();
            if (random != -1)
            {
                // random is a myCells slot, so the cell is matched on myIndex rather than taken
                // from cells by position.
                CardCell cell = cells.Find(c => c.myIndex == random);
                cell.SetWildCard(type, true);
            }
        }



        if (type == WildCardType.DoublePayout)
        {
            Game.giveWildCardDoublePayout = true;
            wildCardTextLabel.text = type.ToString().ToUpper();
            wildCardTextLabel.gameObject.SetActive(true);
            wildCardTextLabel.transform.localScale = Vector3.zero;
            wildCardTextLabel.transform.scaleTo(1, new Vector3(2, 2, 2)).setOnCompleteHandler(a =>
            {
                wildCardTextLabel.transform.scaleTo(.2f, Vector3.zero).setOnCompleteHandler(b =>
                {
                    wildCardTextLabel.gameObject.SetActive(false);
                });
            });
        }

    }
    /// <summary>
    /// Returns the myIndex of a random candidate, or -1 when none remain. Integer Random.Range
    /// excludes its upper bound, so with 3 candidates it picks index 0, 1 or 2.
    /// </summary>
    private int GetRandomUnusedCell()
    {
        var unusedCells = cells.FindAll(c => c.ticked == false && c.hasBooster == false);
        if (unusedCells.Count == 0)
        {
            return -1;
        }
        var cell = unusedCells[UnityEngine.Random.Range(0, unusedCells.Count)];
        return cell.myIndex;

    }
    /// <summary>
    /// Counts complete patterns over myCells, where -1 marks a daubed slot, and returns true when
    /// there is at least one. The first loop checks slot i in every range (i, i+5, …, i+20); the
    /// second checks all five picks of one range (5i..5i+4). For example, slots 3, 8, 13, 18 and 23
    /// all at -1 complete the first loop at i = 3. Slot 12 is set to -1 by its cell's Start, so it
    /// counts toward every pattern through it.
    /// </summary>
    public bool IsBingo()
    {
        string st = gameObject.name + "\n";
        for (int i = 0; i < myCells.Length; i++)
        {
            st = st + myCells[i] + "\n";
        }
        Debug.Log("isBingo " + st);
        int bingoCount = 0;
        currentBingoList = new List<CardCell>();
        for (int i = 0; i < 5; i++)//col
        {
            int countCol = 0;
            for (int j = 0; j < 5; j++)//row
            {
                if (myCells[i + (5 * j)] == -1)
                {
                    countCol++;
                    currentBingoList.Add(cells[i + (5 * j)]);
                }
            }
            if (countCol == 5)
            {
                bingoCount++;
            }
        }
        currentBingoList = new List<CardCell>();
        for (int i = 0; i < 5; i++)//row
        {
            int countRow = 0;
            for (int j = 0; j < 5; j++)//col
            {
                if (myCells[(5 * i) + (j)] == -1)
                {
                    countRow++;
                    currentBingoList.Add(cells[i + (5 * j)]);
                }
            }
            if (countRow == 5)
            {
                bingoCount++;
            }
        }

        currentBingoList = new List<CardCell>();
        // Diagonal from slot 0 to slot 24 in steps of 6; the next check runs from slot 4 to slot
        // 20 in steps of 4.
        if (myCells[0] == -1 && myCells[6] == -1 && myCells[12] == -1 && myCells[18] == -1 && myCells[24] == -1)//cross
        {
            bingoCount++;
            currentBingoList.Add(cells[0]);
            currentBingoList.Add(cells[6]);
            currentBingoList.Add(cells[12]);
            currentBingoList.Add(cells[18]);
            currentBingoList.Add(cells[24]);
        }
        currentBingoList = new List<CardCell>();
        if (myCells[4] == -1 && myCells[8] == -1 && myCells[12] == -1 && myCells[16] == -1 && myCells[20] == -1)//cross
        {
            bingoCount++;
            currentBingoList.Add(cells[4]);
            currentBingoList.Add(cells[8]);
            currentBingoList.Add(cells[12]);
            currentBingoList.Add(cells[16]);
            currentBingoList.Add(cells[20]);
        }
        currentBingoList = new List<CardCell>();
        // The four corner slots of the 5x5 myCells layout plus slot 12.
        if (myCells[0] == -1 && myCells[4] == -1 && myCells[12] == -1 && myCells[20] == -1 && myCells[24] == -1)
        {
            bingoCount++;
            currentBingoList.Add(cells[0]);
            currentBingoList.Add(cells[4]);
            currentBingoList.Add(cells[12]);
            currentBingoList.Add(cells[20]);
            currentBingoList.Add(cells[24]);
        }

        if (bingoCount >= 1)
        {
            return true;
        }
        return false;
    }
    private bool anyCellGotCoinWildCard()
    {
        return cells.Any(c => c.gotWildCardCoinReward);
    }
    public List<CardCell> cells = new List<CardCell>();
    List<CardCell> currentBingoList;

    public UILabel wildCardTextLabel;
}
