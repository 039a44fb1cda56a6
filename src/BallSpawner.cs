using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Draws the 75 bingo balls in shuffledBalls order. Online only the master client draws and
/// PhotonManager hands each ball to every client; offline this spawner handles its own balls.
/// </summary>
public class BallSpawner : MonoBehaviour
{
    public static event Action<int> OnBallSpawnedEvent;
    public static event Action<int> OnRecievedBallFromServerEvent;
    public static event Action OnBallSpawnFinishedEvent;

    public int[] shuffledBalls;
    public float spawnInterval = 4;
    public NumberPanel numberPanel;
    public UILabel currentBallLabel;

    int lastDrawnBall;

    public void InitBallSpawner()
    {
        shuffledBalls = new int[75];
        for (int i = 0; i < 75; i++)
        {
            shuffledBalls[i] = i + 1;
        }
        shuffledBalls.Shuffle();
        Debug.Log("InitBallSpawner");
    }

    /// <summary>
    /// Starts (or, for a new master client, resumes) drawing from the first ball of shuffledBalls
    /// not yet in GameManager.spawnedBalls.
    /// </summary>
    public void StartSpawningBalls()
    {
        if (shuffledBalls == null || shuffledBalls.Length != 75)
        {
            InitBallSpawner();
        }
        StopAllCoroutines();
        StartCoroutine(SpawnBalls());
    }

    IEnumerator SpawnBalls()
    {
        while (GameManager.instance.currentGameState != InGameState.ResultScreen)
        {
            yield return new WaitForSeconds(spawnInterval);
            // Overlays such as the pause screen hold the draw until play resumes.
            if (GameManager.instance.currentGameState != InGameState.GameScene)
            {
                continue;
            }
            int ball = Array.Find(shuffledBalls, b => !GameManager.instance.spawnedBalls[b - 1]);
            if (ball == 0)
            {
                Debug.Log("All balls spawned");
                if (OnBallSpawnFinishedEvent != null)
                {
                    OnBallSpawnFinishedEvent();
                }
                if (!GameManager.instance.onlineMultiplayerEnabled)
                {
                    HandleBallSpawnFinished();
                }
                yield break;
            }
            lastDrawnBall = ball;
            Debug.Log("Ball spawned " + ball);
            if (OnBallSpawnedEvent != null)
            {
                OnBallSpawnedEvent(ball);
            }
            if (!GameManager.instance.onlineMultiplayerEnabled)
            {
                HandleCurrentSpawnedBall(ball);
            }
        }
    }

    /// <summary>
    /// Runs on every client for each drawn ball. The client that drew it already raised
    /// OnBallSpawnedEvent, so only the others raise OnRecievedBallFromServerEvent.
    /// </summary>
    public void HandleCurrentSpawnedBall(int ball)
    {
        GameManager.instance.spawnedBalls[ball - 1] = true;
        numberPanel.MarkBallSpawned(ball - 1);
        currentBallLabel.text = ball.ToString();
        if (ball != lastDrawnBall && OnRecievedBallFromServerEvent != null)
        {
            OnRecievedBallFromServerEvent(ball);
        }
    }

    /// <summary>
    /// Ends the local round after the last ball: a win at the earned rank, else a loss.
    /// </summary>
    public void HandleBallSpawnFinished()
    {
        if (GameManager.instance.currentGameState != InGameState.GameScene)
        {
            return;
        }
        Player localPlayer = GameManager.instance.localPlayer;
        bool won = localPlayer != null && localPlayer.earnedRank <= GameManager.instance.maxWinners;
        Debug.Log("HandleBallSpawnFinished won " + won);
        GameManager.instance.uiGameOverScreen.Init(won, won ? localPlayer.earnedRank : 0);
    }
}
