using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Tests share one static engine: each loads its scene the way the example does.
public static class Game
{
    public static void Load(string scene, int seed = 1, string prefs = "")
    {
        PlayerPrefs.DeleteAll();
        foreach (string pair in prefs.Split(' ', System.StringSplitOptions.RemoveEmptyEntries))
        {
            PlayerPrefs.SetInt(pair.Split('=')[0], int.Parse(pair.Split('=')[1]));
        }
        UnityEngine.Random.InitState(seed);
        Scenes.Register();
        Application.LoadLevel(scene);
        Frames(2);
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame();
        }
    }

    public static int Count(int row)
    {
        int count = 0;
        for (int j = 0; j < 12; j++)
        {
            count += ManagerController.Instance.Balls[row, j] != null ? 1 : 0;
        }
        return count;
    }
}
