/*
 * Watches balls staying inside this trigger line to end the round. In play mode 3, any ball other
 * than the one in flight shows game over at once. Other modes stop downward movement, flash the
 * line red, play the alarm once and schedule CallGameOver. After CallGameOver sets isGameOver, a
 * ball still touching the line shows the game-over screen.
 */
using UnityEngine;
using DG.Tweening;

public class LineGameOver : MonoBehaviour
{
    public bool isCollider;
    public bool isGameOver;

    /// <summary>
    /// Set in Awake, so the most recently awakened instance is the one reached.
    /// </summary>
    public static LineGameOver ins;
    /// <summary>
    /// Delay in seconds before CallGameOver runs.
    /// </summary>
    int timeCallGameOver;

    void Awake()
    {
        ins = this;
    }

    // Use this for initialization
    void Start()
    {
        isGameOver = false;
        isCollider = false;
        timeCallGameOver = 3;
    }

    void OnTriggerStay2D(Collider2D coll)
    {
        //gameover check o day
        if (coll.gameObject.tag == "Ball")
        {
            // TypePlay defaults to 1 when unset; LevelItem stores 3 when a level is picked.
            if (PlayerPrefs.GetInt("TypePlay", 1) == 3)
            {
                // With no ball in flight, any touching ball counts; otherwise the flying ball
                // itself is ignored.
                if (ManagerController.Instance.FlyingBall == null)
                {
                    GameBoard.Instance.ShowGameOver();
                }
                else if (ManagerController.Instance.FlyingBall.gameObject != coll.gameObject)
                {
                    GameBoard.Instance.ShowGameOver();
                }
            }
            else
            {
                if (ManagerController.Instance.FlyingBall == null)
                {
                    ManagerController.Instance.IsMoveDown = false;
                    gameObject.GetComponent<SpriteRenderer>().material.DOColor(Color.red, 1).SetLoops(10);
                    if (!isCollider)
                    {
                        SoundManager.Instance.PlayAooga();
                    }
                    isCollider = true;
                    // OnTriggerStay2D fires every physics step while contact lasts, so this Invoke
                    // is queued again each step; isCollider only keeps the sound from repeating.
                    Invoke("CallGameOver", timeCallGameOver);
                }
                else if (ManagerController.Instance.FlyingBall.gameObject != coll.gameObject)
                {
                    ManagerController.Instance.IsMoveDown = false;
                    gameObject.GetComponent<SpriteRenderer>().material.DOColor(Color.red, 1).SetLoops(10);
                    if (!isCollider)
                    {
                        SoundManager.Instance.PlayAooga();
                    }
                    isCollider = true;
                    Invoke("CallGameOver", timeCallGameOver);
                }

                // Checked on each stay event, so game over appears on the first contact after the
                // delay has passed.
                if (isGameOver)
                {
                    if (ManagerController.Instance.FlyingBall == null)
                    {
                        SoundManager.Instance.PauseAooga();
                        GameBoard.Instance.ShowGameOver();
                    }
                    else if (ManagerController.Instance.FlyingBall.gameObject != coll.gameObject)
                    {
                        SoundManager.Instance.PauseAooga();
                        GameBoard.Instance.ShowGameOver();
                    }
                }
            }

        }
    }


    void CallGameOver()
    {

        isGameOver = true;
        ManagerController.Instance.IsMoveDown = true;
    }


}
