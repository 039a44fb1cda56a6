/*
 * Keeps a 25-number bingo card for an AI-controlled player and marks it as balls are drawn. A card
 * is either rebuilt from stored AICardData or generated at random, and the random path also
 * returns the AICardData it produced. Both paths fill cardCells and a parallel tickedCells list of
 * 25 zeros, and one of them must run before any ball arrives. While enabled, the component takes
 * balls from both BallSpawner events, ticks a matching cell, latches completedBingo once isBingo
 * finds a finished pattern, and asks the player to refresh its progress bar. BingoProgress reports
 * the most advanced of thirteen patterns.
 */
using LitJson;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class AICard : MonoBehaviour {
    [HideInInspector]
    public Player aiPlayer;

    public List<int> cardCells = new List<int>();
    /// <summary>
    /// Parallel to cardCells: 0 for an unmarked cell, -1 once its number is drawn. Every pattern
    /// check reads indices 0-24 directly, so it must hold 25 entries; an empty list is handled, but
    /// a shorter one throws.
    /// </summary>
    public List<int> tickedCells = new List<int>();

    [Header("B")]
    public List<int> range1 = new List<int>();
    [Header("I")]
    public List<int> range2 = new List<int>();
    [Header("N")]
    public List<int> range3 = new List<int>();
    [Header("G")]
    public List<int> range4 = new List<int>();
    [Header("O")]
    public List<int> range5 = new List<int>();

    /// <summary>
    /// Once set, later balls are no longer ticked, though the progress bar still updates.
    /// </summary>
    private bool completedBingo = false;


    /// <summary>
    /// Rebuilds a stored card. ToList makes new lists, so this component owns its ranges apart from
    /// the AICardData.
    /// </summary>
    public void CreateAICard(AICardData card) {
        range1 = card.range1.ToList<int>();
        range2 = card.range2.ToList<int>();
        range3 = card.range3.ToList<int>();
        range4 = card.range4.ToList<int>();
        range5 = card.range5.ToList<int>();

        cardCells.AddRange(range1);
        cardCells.AddRange(range2);
        cardCells.AddRange(range3);
        cardCells.AddRange(range4);
        cardCells.AddRange(range5);

        for (int i = 0; i < 25; i++) {
            tickedCells.Add(0);
        }
    }
    /// <summary>
    /// Generates a random card and returns its data, so the same card can be rebuilt later through
    /// the overload above.
    /// </summary>
    public AICardData CreateAICard() {

        // Each column draws from its own block of 15: range1 gets 1-15, range2 16-30, and so on up
        // to range5 with 61-75.
        for (int i = 0; i < 15; i++) {
            range1.Add(i + 1);
            range2.Add((15) + i + 1);
            range3.Add((15 * 2) + i + 1);
            range4.Add((15 * 3) + i + 1);
            range5.Add((15 * 4) + i + 1);
        }
        range1.Shuffle();
        range2.Shuffle();
        range3.Shuffle();
        range4.Shuffle();
        range5.Shuffle();

        // RemoveRange(5, 10) drops indices 5-14, keeping the first five shuffled numbers of each
        // block, 25 in all.
        range1.RemoveRange(5, 10);
        range2.RemoveRange(5, 10);
        range3.RemoveRange(5, 10);
        range4.RemoveRange(5, 10);
        range5.RemoveRange(5, 10);
        // Appended B through O so that cardCells follows the column-major layout the pattern
        // checks index into.
        cardCells.AddRange(range1);
        cardCells.AddRange(range2);
        cardCells.AddRange(range3);
        cardCells.AddRange(range4);
        cardCells.AddRange(range5);
        for (int i = 0; i < 25; i++) {
            tickedCells.Add(0);
        }

        return new AICardData(range1.ToArray(), range2.ToArray(), range3.ToArray(), range4.ToArray(), range5.ToArray());
    }

    /// <summary>
    /// OnDisable removes the same handlers, so a disabled or destroyed card stops receiving balls.
    /// </summary>
    private void OnEnable() {
        BallSpawner.OnBallSpawnedEvent += OnBallSpawned;
        BallSpawner.OnRecievedBallFromServerEvent += OnRecievedBallFromServer;
    }
    private void OnDisable() {
        BallSpawner.OnBallSpawnedEvent -= OnBallSpawned;
        BallSpawner.OnRecievedBallFromServerEvent -= OnRecievedBallFromServer;
    }
    void OnRecievedBallFromServer(int ballNum) {
        // Balls from the server go through the same path as locally spawned ones.
        OnBallSpawned(ballNum);
    }
    void OnBallSpawned(int ballNum) {
        // Cards whose player is not an AI ignore balls and skip the progress update.
        if (aiPlayer.playerType != PlayerType.AI)
            return;
        if (cardCells.Contains(ballNum) && completedBingo == false) {

            // Card numbers come from disjoint blocks and are picked without repeats, so the first
            // match is the only one.
            int id = cardCells.FindIndex(c => c == ballNum);
            if (id >= 0) {
                tickedCells[id] = -1;
            }
            if (isBingo())
                completedBingo = true;
        }
        // Runs for every ball an AI card receives, whether or not it matched.
        aiPlayer.UpdateProgressBar();
    }


    /// <summary>
    /// Counts the marked cells in each of 13 patterns. It returns the highest count, from 0 to 5,
    /// and that pattern in type.
    /// </summary>
    public int BingoProgress(out BingoType type) {
        if (tickedCells == null || tickedCells.Count == 0) {
            type = BingoType.None;
            return 0;
        }
        List<BingoRunType> bingoRunTypes = new List<BingoRunType>();
        bingoRunTypes.Clear();

        // The third argument is a tie-break priority. When patterns share the top count, the
        // higher priority wins, so row1 wins every tie and corners loses every tie.
        BingoRunType row1 = new BingoRunType(BingoType.row1, 0, 13);
        BingoRunType row2 = new BingoRunType(BingoType.row2, 0, 12);
        BingoRunType row3 = new BingoRunType(BingoType.row3, 0, 11);
        BingoRunType row4 = new BingoRunType(BingoType.row4, 0, 10);
        BingoRunType row5 = new BingoRunType(BingoType.row5, 0, 9);
        BingoRunType col1 = new BingoRunType(BingoType.column1, 0, 8);
        BingoRunType col2 = new BingoRunType(BingoType.column2, 0, 7);
        BingoRunType col3 = new BingoRunType(BingoType.column3, 0, 6);
        BingoRunType col4 = new BingoRunType(BingoType.column4, 0, 5);
        BingoRunType col5 = new BingoRunType(BingoType.column5, 0, 4);
        BingoRunType diagLeftOrDown = new BingoRunType(BingoType.diagLeft, 0, 3);
        BingoRunType diagRightOrUp = new BingoRunType(BingoType.diagRight, 0, 2);
        BingoRunType corners = new BingoRunType(BingoType.corners, 0, 1);

        //row1
        int row1_i = 0;
        // A row takes the same position from each column, so row1 steps through 0, 5, 10, 15, 20.
        for (int i = 0; i < 5; i++) {
            if (tickedCells[row1_i] == -1) {
                row1.val += 1;
            }
            row1_i = row1_i + 5;
        }
        //row2
        int row2_i = 1;
        for (int i = 0; i < 5; i++) {
            if (tickedCells[row2_i] == -1) {
                row2.val += 1;
            }
            row2_i = row2_i + 5;
        }
        //row3
        int row3_i = 2;
        for (int i = 0; i < 5; i++) {
            if (tickedCells[row3_i] == -1) {
                row3.val += 1;
            }
            row3_i = row3_i + 5;
        }
        //row4
        int row4_i = 3;
        for (int i = 0; i < 5; i++) {
            if (tickedCells[row4_i] == -1) {
                row4.val += 1;
            }
            row4_i = row4_i + 5;
        }
        //row5
        int row5_i = 4;
        for (int i = 0; i < 5; i++) {
            if (tickedCells[row5_i] == -1) {
                row5.val += 1;
            }
            row5_i = row5_i + 5;
        }

        //col1
        for (int i = 0; i < 5; i++) {
            // A column is one five-index block, here 0-4 for B; the later loops cover 5-9 up to
            // 20-24.
            if (tickedCells[i] == -1) {
                col1.val += 1;
            }
        }
        //col2
        for (int i = 5; i < 10; i++) {
            if (tickedCells[i] == -1) {
                col2.val += 1;
            }
        }
        //col3
        for (int i = 10; i < 15; i++) {
            if (tickedCells[i] == -1) {
                col3.val += 1;
            }
        }
        //col4
        for (int i = 15; i < 20; i++) {
            if (tickedCells[i] == -1) {
                col4.val += 1;
            }
        }
        //col5
        for (int i = 20; i < 25; i++) {
            if (tickedCells[i] == -1) {
                col5.val += 1;
            }
        }

        //diagLeftOrDown
        if (tickedCells[0] == -1) {
            // The main diagonal runs 0, 6, 12, 18, 24, from the first cell of B to the last of O.
            diagLeftOrDown.val += 1;
        }

        if (tickedCells[6] == -1) {
            diagLeftOrDown.val += 1;
        }

        if (tickedCells[12] == -1) {
            diagLeftOrDown.val += 1;
        }

        if (tickedCells[18] == -1) {
            diagLeftOrDown.val += 1;
        }

        if (tickedCells[24] == -1) {
            diagLeftOrDown.val += 1;
        }

        //diagRightOrUp
        if (tickedCells[4] == -1) {
            // The other diagonal runs 4, 8, 12, 16, 20 and shares the centre cell 12.
            diagRightOrUp.val += 1;
        }

        if (tickedCells[8] == -1) {
            diagRightOrUp.val += 1;
        }

        if (tickedCells[12] == -1) {
            diagRightOrUp.val += 1;
        }

        if (tickedCells[16] == -1) {
            diagRightOrUp.val += 1;
        }

        if (tickedCells[20] == -1) {
            diagRightOrUp.val += 1;
        }

        //corners
        if (tickedCells[0] == -1) {
            // The four corners 0, 4, 20, 24 plus the centre cell 12.
            corners.val += 1;
        }

        if (tickedCells[4] == -1) {
            corners.val += 1;
        }

        if (tickedCells[12] == -1) {
            corners.val += 1;
        }

        if (tickedCells[20] == -1) {
            corners.val += 1;
        }

        if (tickedCells[24] == -1) {
            corners.val += 1;
        }

        bingoRunTypes.Add(row1);
        bingoRunTypes.Add(row2);
        bingoRunTypes.Add(row3);
        bingoRunTypes.Add(row4);
        bingoRunTypes.Add(row5);
        bingoRunTypes.Add(col1);
        bingoRunTypes.Add(col2);
        bingoRunTypes.Add(col3);
        bingoRunTypes.Add(col4);
        bingoRunTypes.Add(col5);
        bingoRunTypes.Add(diagLeftOrDown);
        bingoRunTypes.Add(diagRightOrUp);
        bingoRunTypes.Add(corners);

        // The ascending sort puts the highest count last.
        bingoRunTypes.Sort((x, y) => x.val.CompareTo(y.val));

        BingoRunType bingo = bingoRunTypes.Last();
        // Example: row2 and col3 both at 3 with nothing higher. Both are kept, sorted by priority
        // 12 and 6, and row2 is reported. With nothing marked, all 13 tie at 0, so row1 and 0 are
        // returned.
        List<BingoRunType> runList = bingoRunTypes.FindAll(x => x.val == bingo.val);
        runList.Sort((x, y) => x.priority.CompareTo(y.priority));
        type = runList.Last().type;
        return runList.Last().val;
    }

    /// <summary>
    /// True when at least one of the same 13 patterns is fully marked. Only whether bingoCount is
    /// above zero matters.
    /// </summary>
    public bool isBingo() {
        int bingoCount = 0;
        if (tickedCells == null || tickedCells.Count == 0) {
            return false;
        }
        //Check for row completion
        for (int row = 0; row < 5; row++) {
            // Row r reads r, r+5, and so on up to r+20, the same cells as the row loops in
            // BingoProgress.
            int tickedCellsCount = 0;
            for (int col = 0; col < 5; col++) {
                if (tickedCells[row + (5 * col)] == -1) {
                    tickedCellsCount++;
                }                
            }
            if (tickedCellsCount == 5) {
                bingoCount++;
            }
        }
        //Check for column completion
        for (int col = 0; col < 5; col++) {
            // Column c reads the block from c*5 to c*5+4.
            int tickedCellsCount = 0;
            for (int row = 0; row < 5; row++) {
                if (tickedCells[col*5+row] == -1) {
                    tickedCellsCount++;
                }                
            }
            if (tickedCellsCount == 5) {
                bingoCount++;
            }
        }
        //Check for diagnol1
        if ((tickedCells[0] == -1 && tickedCells[6] == -1 && tickedCells[12] == -1 && tickedCells[18] == -1 && tickedCells[24] == -1)) {
            bingoCount++;
        }
        //Check for diagnol2
        if ((tickedCells[4] == -1 && tickedCells[8] == -1 && tickedCells[12] == -1 && tickedCells[16] == -1 && tickedCells[20] == -1)) {
            bingoCount++;
        }
        //Check for Corners as Bingo
        if (tickedCells[0] == -1 && tickedCells[4] == -1 && tickedCells[12] == -1 && tickedCells[20] == -1 && tickedCells[24] == -1) {
            bingoCount++;
        }
        if (bingoCount >= 1) {
            return true;
        }
        return false;
    }
}
[Serializable]
public class AIPlayerCards {
    public string aiPlayerPlayfabID;
    public AICardData[] cards;
    public AIPlayerCards(string aiPlayerPlayfabID, AICardData[] cards) {
        this.aiPlayerPlayfabID = aiPlayerPlayfabID;
        this.cards = cards;
    }
}
