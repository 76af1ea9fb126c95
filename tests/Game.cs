using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Tests share one static engine: each loads its scene as the example does, then plays frames.
public static class Game
{
    public static ManagerController Manager => ManagerController.Instance;

    // prefs such as "TypePlay=3 Level=1" start from an empty PlayerPrefs; null keeps what is saved
    public static StringWriter Load(string scene, string prefs = "", int seed = 1)
    {
        if (prefs != null)
        {
            PlayerPrefs.DeleteAll();
            foreach (string pair in prefs.Split(' ', System.StringSplitOptions.RemoveEmptyEntries))
            {
                // A pair without '=' throws IndexOutOfRangeException, and a value that is not an
                // integer throws FormatException.
                PlayerPrefs.SetInt(pair.Split('=')[0], int.Parse(pair.Split('=')[1]));
            }
        }
        // A fixed seed makes the ball colours the same on every run.
        UnityEngine.Random.InitState(seed);
        Scenes.Register();
        Application.LoadLevel(scene);
        Frames(2);
        // Output is captured only after loading, so log lines from the load are left out.
        var output = new StringWriter();
        System.Console.SetOut(output);
        return output;
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame();
        }
    }

    public static void Shoot(float x, float y)
    {
        Input.mousePosition = new Vector2(x, y);
        Input.mouseHeld = true;
        Engine.Frame();
        Input.mouseUp = true;
        // The press and the release must fall on separate frames for a shot to fire.
        Engine.Frame();
    }

    public static int Count(int row)
    {
        int count = 0;
        // Assumes ten columns per row.
        for (int j = 0; j < 10; j++)
        {
            count += Manager.Balls[row, j] != null ? 1 : 0;
        }
        return count;
    }

    // every ball of the grid gets a colour unlike its neighbours', then the cells given get the colour given
    public static void Paint(int colour, params (int row, int coll)[] cells)
    {
        foreach (BallScript ball in Manager.Balls)
        {
            // (Row * 2 + Coll) % 6 + 1 lies in 1..6, so colour 0 is never given here. Example:
            // [1,3] gives 6 and [1,4] gives 1, so side neighbours differ.
            ball?.SetId((ball.Row * 2 + ball.Coll) % 6 + 1, ball.Row, ball.Coll);
        }
        foreach ((int row, int coll) in cells)
        {
            Manager.Balls[row, coll].SetId(colour, row, coll);
        }
    }

    /// <summary>
    /// A wrong name gives a null FieldInfo and throws NullReferenceException.
    /// </summary>
    public static T Field<T>(string name) =>
        (T)typeof(ManagerController).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Manager);
}
