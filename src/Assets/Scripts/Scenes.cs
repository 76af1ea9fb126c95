/*
 * Register maps the two scene names to builder methods, which Engine.Frame runs after
 * Application.LoadLevel names a scene. Make creates a named object with its activity, parent and
 * local position. The builders then add components and fill the fields that the scripts read:
 * ManagerController's prefab, sprites and positions, the sound clips and the UI texts. Objects
 * made inactive serve as prefabs, or as panels that code switches on later.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The two scenes, built in code: Unity keeps them in scene files, which are not written here.
// A builder sets every field before any Awake runs, as a scene file does. Prefabs are inactive objects.
public static class Scenes
{
    public static void Register()
    {
        Engine.Scenes["GameScenes"] = GameScenes;
        Engine.Scenes["Levels"] = Levels;
    }

    static GameObject Make(string name, float x = 0, float y = 0, Transform parent = null, bool active = true)
    {
        GameObject obj = new GameObject(name);
        obj.SetActive(active);
        obj.transform.SetParent(parent);
        obj.transform.localPosition = new Vector2(x, y);
        return obj;
    }

    static void GameScenes()
    {
        Make("Main Camera").AddComponent<Camera>();
        Make("EventSystem").AddComponent<EventSystem>();
        Make("ManagerAds").AddComponent<ManagerAds>();

        ManagerController manager = Make("ManagerController").AddComponent<ManagerController>();
        manager.NumTypeBall = 7;
        manager.Directs = new List<Vector2>();
        manager.BallImgs = new List<Sprite>();
        // Eight ball images named by index, so the text picture shows a ball's Id as its first
        // letter: a ball with Id 3 draws as 3.
        for (int i = 0; i < 8; i++)
        {
            manager.BallImgs.Add(new Sprite(i.ToString(), 1, 1));
        }
        manager.BonusSprite = new List<Sprite> { new Sprite("x2", 1, 1), new Sprite("x3", 1, 1), new Sprite("x4", 1, 1) };

        // The ball prefab stays inactive and kinematic, with no gravity and its collider off, so
        // nothing moves or collides until code changes these on a spawned copy.
        GameObject ball = Make("Ball", active: false);
        ball.tag = "Ball";
        ball.AddComponent<SpriteRenderer>().sprite = manager.BallImgs[0];
        Rigidbody2D body = ball.AddComponent<Rigidbody2D>();
        body.isKinematic = true;
        body.gravityScale = 0;
        CircleCollider2D circle = ball.AddComponent<CircleCollider2D>();
        circle.radius = 0.45f;
        circle.enabled = false;
        ball.AddComponent<BallScript>();
        manager.BallPrefab = ball;

        // Top's 12 by 1 box lies across the field at y 8, and BallScript treats touching it as
        // reaching row 0. With the 0.45 radius, a ball overlaps it once its centre passes y 7.05
        // (8 - 0.5 - 0.45).
        GameObject top = Make("Top", 0, 8);
        top.AddComponent<SpriteRenderer>().sprite = new Sprite("Top", 12, 1);
        top.AddComponent<BoxCollider2D>().size = new Vector2(12, 1);
        manager.Top = top.transform;
        // Follow is a child of Top, so it moves with Top's position.
        manager.Follow = Make("Follow", parent: top.transform).transform;
        manager.DirectObj = Make("DirectObj", 0, -8).transform;
        manager.SecondBallPos = Make("SecondBallPos", -2, -8.5f).transform;
        // There are two walls, at x -5.75 and 5.75, each a 1 by 20 box tagged Wall for
        // BallScript's bounce. A ball touches the right one once its centre passes x 4.8 (5.75 -
        // 0.5 - 0.45).
        for (int side = -1; side <= 1; side += 2)
        {
            GameObject wall = Make("Wall", side * 5.75f, 0);
            wall.tag = "Wall";
            wall.AddComponent<BoxCollider2D>().size = new Vector2(1, 20);
        }

        GameObject line = Make("LineGameOver", 0, -4);
        line.AddComponent<SpriteRenderer>().sprite = new Sprite("Line", 12, 0.2f);
        line.AddComponent<BoxCollider2D>().size = new Vector2(12, 0.2f);
        line.AddComponent<LineGameOver>();

        Topbar topbar = Make("Topbar").AddComponent<Topbar>();
        topbar.Score = Make("Score", parent: topbar.transform).AddComponent<Text>();
        topbar.BestScore = Make("BestScore", parent: topbar.transform).AddComponent<Text>();
        manager.TopBar = topbar;

        GameBoard board = Make("GameBoard").AddComponent<GameBoard>();
        board.GameOver = Make("GameOver", parent: board.transform, active: false);
        board.GameOver.AddComponent<Text>();
        board.LevelComplete = Make("LevelComplete", parent: board.transform, active: false);
        board.LevelComplete.AddComponent<Text>();

        SoundManager sound = Make("SoundManager").AddComponent<SoundManager>();
        sound.Source = sound.gameObject.AddComponent<AudioSource>();
        sound.Aooga = sound.gameObject.AddComponent<AudioSource>();
        sound.Aooga.clip = new AudioClip("Aooga");
        sound.XCombo = new AudioClip("XCombo");
        sound.XJura = new AudioClip("XJura");
        sound.XSuper = new AudioClip("XSuper");
        sound.Boom = new AudioClip("Boom");
        sound.BoomFail = new AudioClip("BoomFail");

        // The array is indexed by bonus value, so only slots 2 to 4 are used. Each text starts
        // inactive, and switching it on runs BonusMultiplier's OnEnable, which sets the bonus for
        // 5 seconds.
        GameObject[] shown = new GameObject[5];
        for (int i = 2; i <= 4; i++)
        {
            shown[i] = Make("x" + i, active: false);
            shown[i].AddComponent<Text>().text = "x" + i;
            BonusMultiplier bonus = shown[i].AddComponent<BonusMultiplier>();
            bonus.Value = i;
            bonus.ShowTime = 5;
        }
        manager.x2 = shown[2];
        manager.x3 = shown[3];
        manager.x4 = shown[4];

        manager.Effect = Make("Effect", active: false);
        manager.Effect3 = Make("Effect3", active: false);
        manager.Bonus = Make("Bonus", active: false);
        // Bonus holds a Mark child whose SpriteRenderer has no sprite yet.
        Make("Mark", parent: manager.Bonus.transform).AddComponent<SpriteRenderer>();
    }

    static void Levels()
    {
        LevelController levels = Make("LevelController").AddComponent<LevelController>();
        levels.ImgOpen = new Sprite("Open", 1, 1);
        levels.ImgOn = new Sprite("On", 1, 1);
        levels.ImgLock = new Sprite("Lock", 1, 1);

        // This inactive level item is the prefab that LevelController.Start clones for each level;
        // its Image, Button, Text child and three stars are copied with it.
        GameObject item = Make("Level", active: false);
        item.AddComponent<Image>();
        item.AddComponent<Button>();
        LevelItem levelItem = item.AddComponent<LevelItem>();
        Make("Text", parent: item.transform).AddComponent<Text>();
        levelItem.Stars = new List<GameObject>();
        Sprite star = new Sprite("Star", 1, 1);
        // The stars sit at local x 0, 1 and 2 and share one sprite.
        for (int i = 0; i < 3; i++)
        {
            GameObject starObj = Make("Star", i, 0, item.transform);
            starObj.AddComponent<Image>().sprite = star;
            levelItem.Stars.Add(starObj);
        }
        levels.ItemPrefab = item;
    }
}
