/*
 * Shows the end-of-game panels, each with the current score, which first becomes the best score
 * when it is higher. Game over runs once: it pauses the Aooga sound, starts the manager's
 * game-over animation and stops scaled time.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameBoard : MonoBehaviour
{
    public static GameBoard Instance;
    public GameObject GameOver;
    public GameObject LevelComplete;

    bool _isGameOver;

    void Awake()
    {
        Instance = this;
    }

    public void ShowGameOver()
    {
        // A second call is ignored, so the score is stored and the sound paused only once.
        if (_isGameOver)
        {
            return;
        }
        _isGameOver = true;
        SoundManager.Instance.PauseAooga();
        ManagerController.Instance.AniGameOver();
        ShowPanel(GameOver);
        Time.timeScale = 0;
    }

    public void ShowLevelComplete()
    {
        ShowPanel(LevelComplete);
    }

    // the panel shows the score, which is kept as the best when it beats it
    void ShowPanel(GameObject panel)
    {
        int score = ManagerController.Instance.GetScore();
        if (score > ManagerController.Instance.GetBestScore())
        {
            ManagerController.Instance.AddBestScore(score);
        }
        panel.GetComponent<Text>().text = score.ToString();
        panel.SetActive(true);
    }
}
