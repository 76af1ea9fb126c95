// Stand-in for the ads SDK's wrapper (ManagerAds): ads are not rebuilt here, a full-screen ad only prints.
using UnityEngine;

public class ManagerAds : MonoBehaviour
{
    public static ManagerAds Ins;

    void Awake()
    {
        Ins = this;
    }

    public void ShowFull()
    {
        Debug.Log("Ad: a full-screen ad shows");
    }
}
