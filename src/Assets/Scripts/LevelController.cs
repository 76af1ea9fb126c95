/*
 * Builds the level list. Start clones the item prefab once for each entry that ReadLevel returns,
 * passing its index and state. WriteLevel stores the list as comma-separated text under the key
 * Levels.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelController : MonoBehaviour
{
    public static LevelController Instance;
    public Sprite ImgOpen;
    public Sprite ImgOn;
    public Sprite ImgLock;
    public GameObject ItemPrefab;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        List<int> levels = ReadLevel();
        for (int i = 0; i < levels.Count; i++)
        {
            GameObject item = Instantiate(ItemPrefab, transform);
            // The prefab is inactive, so each clone must be switched on.
            item.SetActive(true);
            item.GetComponent<LevelItem>().SetInfor(i, levels[i]);
        }
    }

    // one entry a level: stars 1-3, 0 open, -1 locked; at first level 1 is open and the rest locked
    public static List<int> ReadLevel()
    {
        string saved = PlayerPrefs.GetString("Levels");
        // With nothing saved the key reads as empty, and a list of 45 entries is built instead.
        if (saved != "")
        {
            return new List<int>(System.Array.ConvertAll(saved.Split(','), int.Parse));
        }
        List<int> levels = new List<int> { 0 };
        for (int i = 1; i < 45; i++)
        {
            levels.Add(-1);
        }
        return levels;
    }

    public static void WriteLevel(List<int> levels)
    {
        PlayerPrefs.SetString("Levels", string.Join(",", levels));
    }
}
