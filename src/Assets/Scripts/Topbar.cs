/*
 * Holds the score texts and adds each frame's scaled time to _time.
 */
using UnityEngine;
using UnityEngine.UI;

public class Topbar : MonoBehaviour
{
    public static Topbar Ins;
    public Text BestScore;
    public Text Score;
    public float _time;

    void Awake()
    {
        Ins = this;
    }

    void Update()
    {
        _time += Time.deltaTime;
    }
}
