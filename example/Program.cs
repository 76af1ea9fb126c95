// The host's part: loads a scene, runs frames, takes typed input and prints a text picture (see README).
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

Scenes.Register();
foreach (string[] pair in args.Skip(1).Select(a => a.Split('=')))
{
    if (pair[0] == "seed")
    {
        UnityEngine.Random.InitState(int.Parse(pair[1]));
    }
    else
    {
        PlayerPrefs.SetInt(pair[0], int.Parse(pair[1]));
    }
}
Application.LoadLevel(args[0]);
Engine.Frame();
Engine.Frame();

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    switch (word.FirstOrDefault())
    {
        case "wait":
            for (int i = 0; i < int.Parse(word[1]); i++)
            {
                Engine.Frame();
            }
            break;
        case "aim":
        case "shoot":
            Input.mousePosition = new Vector2(float.Parse(word[1]), float.Parse(word[2])) - (Vector2)Camera.main.transform.position;
            Input.mouseHeld = true;
            Engine.Frame();
            Input.mouseUp = word[0] == "shoot";
            Engine.Frame();
            break;
        case "key":
            Input.spaceDown = word[1] == "space";
            Engine.Frame();
            break;
        case "click":
            GameObject.Find(word[1])?.GetComponent<Button>().onClick.Invoke();
            break;
        case "show":
            Show();
            break;
    }
}

// sprites as the first letter of their name, from x -6 to 6 in steps of 0.5 and from y 10 to -10 in steps
// of 0.86 (a row of balls); a sprite wider than 2 fills its width. Then the UI: texts and images.
static void Show()
{
    char[][] picture = Enumerable.Range(0, 24).Select(_ => new string(' ', 24).ToCharArray()).ToArray();
    foreach (GameObject obj in Engine.Objects.Where(o => o.activeInHierarchy))
    {
        Sprite sprite = obj.GetComponent<SpriteRenderer>()?.sprite;
        Vector3 at = obj.transform.position;
        float half = sprite?.size.x > 2 ? sprite.size.x / 2 : 0;
        int row = (int)Math.Floor((10 - at.y) / 0.86f);
        for (int col = (int)Math.Floor((at.x - half + 6) / 0.5f); sprite != null && row >= 0 && row < 24 && col <= (at.x + half + 6) / 0.5f; col++)
        {
            if (col >= 0 && col < 24)
            {
                picture[row][col] = sprite.name[0];
            }
        }
    }
    Console.WriteLine(string.Join("\n", picture.Select(r => "|" + new string(r) + "|")));
    foreach (GameObject obj in Engine.Objects.Where(o => o.activeInHierarchy))
    {
        Image image = obj.GetComponent<Image>();
        Text text = obj.GetComponent<Text>();
        if (image != null || text != null)
        {
            Console.WriteLine(obj.name + (image != null ? " [" + image.sprite?.name + "]" : "") + (text != null ? ": " + text.text : ""));
        }
    }
}
