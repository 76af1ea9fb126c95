// The host's part, played by a console: it loads a scene, runs frames, takes typed input and prints a text picture.
// dotnet run --project example -- SCENE [Key=Value ...] [seed=N], then commands one a line:
// wait N | aim X Y | shoot X Y | key space | click NAME | show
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
            // the button held over the world point for one frame, then, to shoot, released
            Input.mousePosition = new Vector2(float.Parse(word[1]), float.Parse(word[2])) - (Vector2)Camera.main.transform.position;
            Input.mouseHeld = true;
            Engine.Frame();
            if (word[0] == "shoot")
            {
                Input.mouseUp = true;
                Engine.Frame();
            }
            break;
        case "key":
            Input.spaceDown = word[1] == "space";
            Engine.Frame();
            break;
        case "click":
            GameObject target = GameObject.Find(word[1]);
            if (target)
            {
                target.GetComponent<Button>().onClick.Invoke();
            }
            else
            {
                Console.WriteLine("no active object " + word[1]);
            }
            break;
        case "show":
            Show();
            break;
        default:
            Console.WriteLine("commands: wait N | aim X Y | shoot X Y | key space | click NAME | show");
            break;
    }
}

// active sprites as the first letter of their sprite's name, x from -6 to 6 in steps of 0.5 and y from 10
// to -10 in steps of 0.86 (about a row of balls); sprites wider than 2 fill their width; then the active UI
static void Show()
{
    char[][] picture = Enumerable.Range(0, 24).Select(_ => new string(' ', 24).ToCharArray()).ToArray();
    foreach (GameObject obj in Engine.Objects.Where(o => o.activeInHierarchy))
    {
        SpriteRenderer renderer = obj.GetComponent<SpriteRenderer>();
        Vector3 at = obj.transform.position;
        int row = (int)Math.Floor((10 - at.y) / 0.86f);
        if (renderer == null || renderer.sprite == null || row < 0 || row >= 24)
        {
            continue;
        }
        float half = renderer.sprite.size.x > 2 ? renderer.sprite.size.x / 2 : 0;
        for (int col = (int)Math.Floor((at.x - half + 6) / 0.5f); col <= (int)Math.Floor((at.x + half + 6) / 0.5f); col++)
        {
            if (col >= 0 && col < 24)
            {
                picture[row][col] = renderer.sprite.name[0];
            }
        }
    }
    Console.WriteLine("+" + new string('-', 24) + "+");
    foreach (char[] row in picture)
    {
        Console.WriteLine("|" + new string(row) + "|");
    }
    Console.WriteLine("+" + new string('-', 24) + "+");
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
