/*
 * Runs one round of a hex-grid ball shooter. Awake measures the ball sprite and sets the play mode
 * and fall speed, and Start builds the board from random rows or a JSON map and prepares a loaded
 * ball and a next ball. Each Update drifts the board down through FallDown, aims DirectObj at the
 * held pointer and fires the loaded ball on release. CheckEat, given a ball that has landed in the
 * grid, flood-fills same-Id neighbours through Check, removes groups of three or more and scores
 * them, then CheckBallNoDown floods from row 0 and every ball it cannot reach falls away. The
 * Balls grid, TypeBallCount, the combo and bonus counters and the PlayerPrefs score are shared by
 * all these steps.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ManagerController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awakened instance; CheckEat reads
    /// IsMoveDown through it.
    /// </summary>
    public static ManagerController Instance;
    public Topbar TopBar;
    /// <summary>
    /// Number of colours in play, set in Start; it picks the pool in GetAllValueBall and bounds the
    /// TypeBallCount reset in CheckBallNoDown.
    /// </summary>
    public int NumTypeBall;
    public List<Sprite> BallImgs;
    /// <summary>
    /// Set when a shot is fired; Update only aims and fires while this is false.
    /// </summary>
    public bool IsMoving;
    public GameObject StartPos;
    public Transform DirectObj;
    public GameObject BallPrefab;
    public Transform SecondBallPos;
    public BallScript FlyingBall;
    /// <summary>
    /// Board indexed [row, column], with null marking an empty cell. Static initializers run before
    /// instance ones, so this is 19 by 14, but the loops use only the first NumRow-2 rows and
    /// NumColl-2 columns.
    /// </summary>
    public BallScript[,] Balls = new BallScript[NumRow, NumColl];
    public static int NumRow = 19;
    public static int NumColl = 14;
    /// <summary>
    /// Size of the random starting block that InitFreeMap fills in Free and Time modes.
    /// </summary>
    public int NumRowInit = 4;   
    public int NumCollInit = 10;
    public PlayTypes PlayType = PlayTypes.Free;
    /// <summary>
    /// Filled in Awake with the six hex-neighbour offsets in the order east, north-east,
    /// north-west, west, south-west, south-east.
    /// </summary>
    public List<Vector2> Directs;
    public int Speed = 1;
    public int ScoreBall = 2;
    /// <summary>
    /// Board drift per second, applied each frame by FallDown and scaled by Time.deltaTime.
    /// </summary>
    public Vector2 SpeedFallingDown;
    public Transform Top;
    /// <summary>
    /// In Free and Time modes it moves with the board, and each time it has moved one BallHeight a
    /// new top row is spawned.
    /// </summary>
    public Transform Follow;
    public GameObject Effect;
    public GameObject Bonus;
    public GameObject Effect3;
    public GameObject x2;
    public GameObject x3;
    public GameObject x4;

    /// <summary>
    /// Score multipliers, all 1 from Awake; CheckEat multiplies them into each match score and
    /// swaps the pop effect when any is above 1.
    /// </summary>
    public int Bonus2;
    public int Bonus3;
    public int Bonus4;

    private Vector2 _mousePos;
    private Vector3 _directAngle;
    public bool IsMoveDown;
    /// <summary>
    /// Colour-presence counts by Id. GetTypeBall never deals an Id whose count is 0, and
    /// CheckBallNoDown refills the counts after each match.
    /// </summary>
    private int[] TypeBallCount = new int[12];
    /// <summary>
    /// The loaded ball sits at DirectObj and the next ball at SecondBallPos; neither has a grid
    /// cell.
    /// </summary>
    private BallScript _firstBall;
    private BallScript _secondBall;
    private Vector2 _moveDirect;

    public float BallWidth;
    public float BallHeight;

    /// <summary>
    /// World position of cell [0,0]. Even-parity rows start here and odd-parity rows are shifted
    /// right by half a ball width.
    /// </summary>
    public Vector2 InitPos;
    /// <summary>
    /// Parity of the newest top row in Free and Time; ReSpawnBall flips it on each spawn so rows
    /// keep alternating.
    /// </summary>
    public bool IsOddRow;
    /// <summary>
    /// First grid row that takes part in play and in upward neighbour checks: 1 in Free and Time, 0
    /// in Map.
    /// </summary>
    public int StartRow;

    /// <summary>
    /// Once false, Update returns at once, which freezes aiming, falling and spawning.
    /// </summary>
    private bool _isPlaying;

    /// <summary>
    /// Scratch list for Check, holding the same-colour group being matched.
    /// </summary>
    private List<BallScript> _ballsRemove = new List<BallScript>();
    /// <summary>
    /// Scratch list for CheckNoDown, holding every ball still connected to row 0.
    /// </summary>
    private List<BallScript> _ballsNoDown = new List<BallScript>();

    public List<Sprite> BonusSprite;

    /// <summary>
    /// Bonus indexes found among the balls of the current match.
    /// </summary>
    private List<int> lsBonus;
    /// <summary>
    /// Colour Ids that GetTypeBall may deal.
    /// </summary>
    private List<int> lsNumBall;
    /// <summary>
    /// Balls removed across consecutive successful matches; a miss resets it to 0.
    /// </summary>
    private int numBalleat;
    /// <summary>
    /// Bonus tier reached in the current streak, with 69 holding the tier before the latest
    /// SetBonus call.
    /// </summary>
    private int indexBallBonus;
    private int indexBallDefault;
    /// <summary>
    /// Consecutive-match counter, capped at 4, that picks the combo sound.
    /// </summary>
    private int indexCombo;
    /// <summary>
    /// Count of rows spawned by ReSpawnBall; the Map branch of CheckEat subtracts it from row 14.
    /// </summary>
    private int _rowDown;
    
    private float TimeReSpawn;

    /// <summary>
    /// Cleared on each shot and set again when the next ball finishes tweening into the launcher,
    /// so shots cannot overlap.
    /// </summary>
    private bool canShoot = true;

    private void Awake()
    {
        Instance = this;

        Bonus2 = 1;
        Bonus3 = 1;
        Bonus4 = 1;

        _isPlaying = true;
        GetPlayType();
        // The prefab's rendered bounds give the ball size; the 0.01 padding added below keeps
        // neighbouring balls from touching.
        Vector3 obj = BallPrefab.GetComponent<SpriteRenderer>().bounds.size;
        
        BallWidth = obj.x+0.01f;
        // Row pitch is the sprite height times Mathf.Sin(45) plus padding, and rows are packed
        // closer than columns.
        BallHeight = obj.y * Mathf.Sin(45)+0.01f;
        
        // Centres the board horizontally. With NumColl 14, (14-2-3) is 9, so x = -9*w/2 - w/4 =
        // -4.75 ball widths.
        InitPos.x = -(NumColl - 2 - 3) * BallWidth / 2 - BallWidth / 4;
        IsMoveDown = true;

        // In Free and Time mode, row 0 sits one row above Top and play starts at row 1, so
        // ReSpawnBall can fill row 0 before the rows shift down.
        if (PlayType == PlayTypes.Free || PlayType == PlayTypes.Time)
        {
            InitPos.y = Top.position.y + BallHeight;
            StartRow = 1;
            Top.GetComponent<BoxCollider2D>().enabled = false;
        }
        else
        {
            // In Map mode, row 0 lines up with the bottom edge of Top's sprite; Update keeps
            // re-deriving this as Top moves.
            StartRow = 0;
            InitPos.y =  Top.position.y-Top.GetComponent<SpriteRenderer>().bounds.size.y/2f;
            Top.GetComponent<BoxCollider2D>().enabled = true;
        }
        Directs.Add(new Vector2(BallWidth, 0));
        Directs.Add(new Vector2(BallWidth / 2, BallHeight));
        Directs.Add(new Vector2(-BallWidth / 2, BallHeight));
        Directs.Add(new Vector2(-BallWidth, 0));
        Directs.Add(new Vector2(-BallWidth / 2, -BallHeight));
        Directs.Add(new Vector2(BallWidth / 2, -BallHeight));
        // TypePlay 2 is Time mode, as GetPlayType maps it, and there the board falls 1.5 times as
        // fast.
        if (PlayerPrefs.GetInt("TypePlay", 1) == 2)
        {
            SpeedFallingDown = new Vector2(0, -0.15f);
        }
        else
        {
            SpeedFallingDown = new Vector2(0, -0.1f);
        }
        
        if (PlayType == PlayTypes.Free || PlayType == PlayTypes.Time)
        {
            // Derived from the row height and the fall speed, and only in the two modes that spawn
            // rows.
            TimeReSpawn = BallHeight/(-SpeedFallingDown.y*0.02f)/100*2;
        }
        // Every colour starts present, so GetTypeBall can deal any pooled Id before the first
        // CheckBallNoDown recount.
        for (int i = 0; i < TypeBallCount.Length; i++)
        {
            TypeBallCount[i] = 1;
        }
    }

    /// <summary>
    /// Called by FallDown after the board has drifted one row height. If row 15 (NumRow-4) is
    /// empty, it shifts every row down one cell and fills row 0 with ten new balls; otherwise it
    /// ends the game.
    /// </summary>
    private void ReSpawnBall()
    {
       
            _rowDown++;
            bool isDown = true;
            // The game-over test: any ball in row 15, across the twelve playable columns, blocks
            // the shift.
            for (int i = 0; i < NumColl - 2; i++)
            {
                if (Balls[NumRow - 2 - 2, i] != null)
                {
                    isDown = false;
                    break;
                }
            }
          
            if (isDown)
            {
                Follow.position = Top.position;
                // The new row takes the opposite parity to the row that becomes row 1, which keeps
                // the hex stagger correct.
                IsOddRow = !IsOddRow;
                // Runs bottom-up from row 16 so each ball moves into a cell that is already empty;
                // top-down order would overwrite balls before moving them.
                for (int i = NumRow - 2 - 1; i > 0; i--)
                {
                    for (int j = 0; j < NumColl-2; j++)
                    {
                        if (Balls[i - 1, j] != null)
                        {
                            Balls[i, j] = Balls[i - 1, j];
                            Balls[i - 1, j] = null;
                            Balls[i, j].Row = i;
                            Balls[i, j].Coll = j;
                            Balls[i, j].IsOddRow = Balls[i, j].IsOddRow;
                            Balls[i, j].SetName();
                        }
                    }
                }

                // Ten new balls at y offset 0 from InitPos, since the older rows have already
                // drifted one row height below it.
                for (int j = 0; j < 10; j++)
                {
                    Balls[0, j] = null;
                    Vector2 pos;
                    int type = GetTypeBall();
                    if (!IsOddRow)
                    {
                        pos.x = j * BallWidth;
                    }
                    else
                    {
                        pos.x = j * BallWidth + BallWidth / 2;
                    }

                    pos.y = 0 * BallHeight;

                    Balls[0, j] = GetBall(pos + InitPos);
                    Balls[0, j].SetId(type, 0, j);
                    Balls[0, j].GetComponent<CircleCollider2D>().enabled = true;
                    Balls[0, j].IsOddRow = IsOddRow;
                }

                // At columns 2, 4, 6 and 8, a coin flip copies the colour of the ball below into
                // that column or the one to its left, so new rows tend to join existing groups.
                int x = 2;
                int id;
                int r;
                if (Balls[1, x] != null)
                {
                    id = Balls[1, x].Id;
                    r = Random.Range(0, 2);
                    if (r == 0)
                    {
                        Balls[0, x].SetId(id, 0, x);
                    }
                    else
                    {
                        if (x - 1 > 0)
                        {
                            Balls[0, x - 1].SetId(id, 0, x - 1);
                        }
                    }
                }

                x = 4;

                if (Balls[1, x] != null)
                {
                    id = Balls[1, x].Id;
                    r = Random.Range(0, 2);
                    if (r == 0)
                    {
                        Balls[0, x].SetId(id, 0, x);
                    }
                    else
                    {
                        if (x - 1 > 0)
                        {
                            Balls[0, x - 1].SetId(id, 0, x - 1);
                        }
                    }
                }

                x = 6;

                if (Balls[1, x] != null)
                {
                    id = Balls[1, x].Id;
                    r = Random.Range(0, 2);
                    if (r == 0)
                    {
                        Balls[0, x].SetId(id, 0, x);
                    }
                    else
                    {
                        if (x - 1 > 0)
                        {
                            Balls[0, x - 1].SetId(id, 0, x - 1);
                        }
                    }
                }

                x = 8;

                if (Balls[1, x] != null)
                {
                    id = Balls[1, x].Id;
                    r = Random.Range(0, 2);
                    if (r == 0)
                    {
                        Balls[0, x].SetId(id, 0, x);
                    }
                    else
                    {
                        if (x - 1 > 0)
                        {
                            Balls[0, x - 1].SetId(id, 0, x - 1);
                        }
                    }
                }

            }
            else
            {
                // The shift was blocked, so play stops and the game-over screen opens.
                _isPlaying = false;
                GameBoard.Instance.ShowGameOver();
            }

    }

    /// <summary>
    /// Empties the grid from StartRow down. Each cell is nulled before its ball is dropped, so no
    /// later grid scan sees it; the ball gets gravity and a random push, loses its collider and is
    /// destroyed after one second.
    /// </summary>
    public void AniGameOver()
    {
        for (int i = StartRow; i < NumRow - 2; i++)
        {
            for (int j = 0; j < NumColl - 2; j++)
            {
                if (Balls[i, j] != null)
                {
                    GameObject ball = Balls[i, j].gameObject;
                    Balls[i, j] = null;
                    ball.name = "Down";
                    ball.GetComponent<Rigidbody2D>().isKinematic = false;
                    ball.GetComponent<Rigidbody2D>().gravityScale = 2;
                    ball.GetComponent<CircleCollider2D>().enabled = false;
                    ball.GetComponent<Rigidbody2D>()
                        .AddForce(new Vector3(Random.Range(10, 100), Random.Range(10, 100), 0));
                    Destroy(ball, 1f);
                }
            }
        }
    }

    /// <summary>
    /// Maps the stored TypePlay, which defaults to 1, onto the mode: 1 Free, 2 Time, 3 Map. Any
    /// other value leaves PlayType unchanged.
    /// </summary>
    private void GetPlayType()
    {
        int type = PlayerPrefs.GetInt("TypePlay", 1);
        switch (type)
        {
            case 1:
                PlayType = PlayTypes.Free;
                break;
            case 2:
                PlayType = PlayTypes.Time;
                break;
            case 3:
                PlayType = PlayTypes.Map;
                break;
        }
    }

    /// <summary>
    /// Rebuilds the Id pool for GetTypeBall. Only 3, 5 and 7 fill it; for any other count the pool
    /// stays empty.
    /// </summary>
    private void GetAllValueBall(int numTypeBall)
    {
        lsNumBall = new List<int>();
        switch (numTypeBall)
        {
            case 3:
                lsNumBall.Add(0);
                lsNumBall.Add(1);
                lsNumBall.Add(2);
                break;
            case 5:
                lsNumBall.Add(0);
                lsNumBall.Add(1);
                lsNumBall.Add(2);
                lsNumBall.Add(3);
                lsNumBall.Add(4);
                break;
            case 7:
                print("vao day");
                lsNumBall.Add(0);
                lsNumBall.Add(1);
                lsNumBall.Add(2);
                lsNumBall.Add(3);
                lsNumBall.Add(4);
                lsNumBall.Add(5);
                lsNumBall.Add(6);
                lsNumBall.Add(7);
       
                break;
        }
    }
    // Use this for initialization
    void Start()
    {
        // Each round restarts at normal time scale with the stored score reset to 0 and shown.
        Time.timeScale = 1;
        indexCombo = 0;
        PlayerPrefs.SetInt("Score", 0);
        TopBar.Score.text = GetScore().ToString();
        GetPlayType();
        switch (PlayType)
        {
            case PlayTypes.Free:
                NumTypeBall = PlayerPrefs.GetInt("NumTypeBall", 3);
                // Free and Time store Level 0, so their best-score keys use level 0.
                Level(0);
                GetAllValueBall(NumTypeBall);
                InitFreeMap();
                break;
            case PlayTypes.Map:
                NumTypeBall = 3;
                GetAllValueBall(NumTypeBall);
                // Map loads the map file numbered by the stored Level, which defaults to 1.
                Read(Level());
                break;
            case PlayTypes.Time:
                NumTypeBall = PlayerPrefs.GetInt("NumTypeBall", 3);
                Level(0);
                GetAllValueBall(NumTypeBall);
                InitFreeMap();
                break;
        }
        // Read only after the Level is settled, because the best-score key includes it.
        TopBar.BestScore.text = GetBestScore().ToString();

        // Row and column 0 are passed only because SetId takes them; these two balls are not
        // placed in Balls.
        _firstBall = GetBall(DirectObj.position);
        _firstBall.SetId(GetTypeBall(), 0, 0);

        _secondBall = GetBall(SecondBallPos.position);
        _secondBall.SetId(GetTypeBall(), 0, 0);
    }

    // Update is called once per frame
    void Update()
    {
        if (!_isPlaying)
        {
            return;
        }

        if (PlayType == PlayTypes.Free || PlayType == PlayTypes.Time)
        {
            
        }
        else
        {
            // Top drifts in Map mode, so the row-0 reference is moved with its bottom edge every
            // frame.
            InitPos.y =  Top.position.y-Top.GetComponent<SpriteRenderer>().bounds.size.y/2f;
        }

        if (IsMoveDown)
        {
            FallDown();
        }
        // Aiming and firing are skipped while a shot is in flight or the pointer is over a UI
        // element.
        if (!IsMoving && !EventSystem.current.IsPointerOverGameObject())
        {
            if (Input.GetMouseButton(0))
            {
                _mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                // Only points more than 0.5 units above the launcher turn it, so it cannot aim
                // sideways or down; the stored angle is CallAngle's result minus 90.
                if (_mousePos.y > DirectObj.position.y + 0.5f)
                {
                    _directAngle.z = DirectObj.CallAngle(_mousePos) - 90;
                    DirectObj.eulerAngles = _directAngle;
                }
            }

            // Release fires along the last accepted aim, and only if the previous reload tween has
            // finished.
            if (Input.GetMouseButtonUp(0) && canShoot)
            {
                if (_mousePos.y > DirectObj.position.y + 0.5f)
                {
                    FlyingBall = null;
                    FlyingBall = _firstBall;
                    IsMoving = true;
                    // Adding 90 back undoes the offset used for the sprite rotation. For example,
                    // z = 0 gives (cos 90°, sin 90°) = (0, 1), straight up at a speed of 20.
                    _moveDirect.x = Mathf.Cos((_directAngle.z + 90) * Mathf.Deg2Rad);
                    _moveDirect.y = Mathf.Sin((_directAngle.z + 90) * Mathf.Deg2Rad);
                    _moveDirect *= 20;
                    _firstBall.GetComponent<Rigidbody2D>().velocity = _moveDirect;
                    _firstBall.GetComponent<Rigidbody2D>().isKinematic = false;
                    _firstBall.GetComponent<CircleCollider2D>().enabled = true;
                    // The next ball tweens into the launcher over 0.5 s, and canShoot stays false
                    // until the tween's OnComplete runs.
                    _firstBall = _secondBall;
                    _firstBall.transform.DOMove(DirectObj.position, 0.5f).OnComplete(() =>
                    {
                        canShoot = true;
                    });
                    _secondBall = null;
                    canShoot = false;
                    // A new next ball is dealt right away at the preview spot.
                    _secondBall = GetBall(SecondBallPos.position);
                    _secondBall.SetId(GetTypeBall(), 0, 0);
                    

                }
            }
        }

        // Space swaps the colours of the loaded and next balls.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            
            SwapsBall();
        }
    }

    /// <summary>
    /// Swaps the colours by Id only; both ball objects stay where they are.
    /// </summary>
    public void SwapsBall()
    {
        var tmp = _firstBall.Id;
        _firstBall.SetId(_secondBall.Id, 0, 0);
        _secondBall.SetId(tmp, 0, 0);
    }

    /// <summary>
    /// Spawns a ball from BallPrefab through the Spawn extension at the given world position and
    /// returns its BallScript.
    /// </summary>
    private BallScript GetBall(Vector2 pos)
    {
        var ball = BallPrefab.Spawn(pos, Quaternion.identity);
        return ball.GetComponent<BallScript>();
    }

    /// <summary>
    /// Picks a random Id from lsNumBall and re-rolls while that colour's TypeBallCount is 0, so at
    /// least one pooled colour must have a nonzero count for the loop to end.
    /// </summary>
    private int GetTypeBall()
    {
        int rand = UnityEngine.Random.Range(0, lsNumBall.Count);
        rand = lsNumBall[rand];
        while (TypeBallCount[rand] == 0)
        {
            rand = UnityEngine.Random.Range(0, lsNumBall.Count);
            rand = lsNumBall[rand];
        }

        return rand;
    }

    /// <summary>
    /// Fills a NumRowInit by NumCollInit block from row 0 with random colours. Even rows start at
    /// InitPos and odd rows are shifted half a width, each row one BallHeight lower.
    /// </summary>
    private void InitFreeMap()
    {
        int type;    
        
        Vector2 pos = Vector2.zero;
        for (int i = 0; i < NumRowInit; i++)
        {
            for (int j = 0; j < NumCollInit; j++)
            {
                type = GetTypeBall();
                if (i % 2 == 0)
                {
                    pos.x = j * BallWidth;
                }
                else
                {
                    pos.x = j * BallWidth + BallWidth / 2;
                }

                pos.y = -i * BallHeight;

                Balls[i, j] = GetBall(pos + InitPos);
                Balls[i, j].SetId(type, i, j);
                Balls[i, j].GetComponent<CircleCollider2D>().enabled = true;
                Balls[i, j].IsOddRow = !(i % 2 == 0);
            }

            // From row 3 on, columns 1, 2, 3, 5, 7 and 9 copy the colour of the row above; row 3
            // repeats row 2's colours there, which makes ready-made vertical pairs.
            if (i > 2)
            {
                int x = 1;
                int id = Balls[i - 1, x].Id;
                Balls[i, x].SetId(id, i, x);

                x = 2;
                id = Balls[i - 1, x].Id;
                Balls[i, x].SetId(id, i, x);

                x = 3;
                id = Balls[i - 1, x].Id;
                Balls[i, x].SetId(id, i, x);

                x = 5;
                id = Balls[i - 1, x].Id;
                Balls[i, x].SetId(id, i, x);

                x = 7;
                id = Balls[i - 1, x].Id;
                Balls[i, x].SetId(id, i, x);

                x = 9;
                id = Balls[i - 1, x].Id;
                Balls[i, x].SetId(id, i, x);
            }
        }
    }

    /// <summary>
    /// Loads the text asset Map/map{mapId} from Resources and reads the first layer's data array in
    /// row-major order, ten values per row (NumColl-4), covering rows StartRow to 15.
    /// </summary>
    public void Read(int mapId=0)
    {
        
        string jsonFile = (Resources.Load("Map/map"+mapId) as TextAsset).text;
        SimpleJSON.JSONNode obj = SimpleJSON.JSON.Parse(jsonFile);
        SimpleJSON.JSONArray datas = obj["layers"][0]["data"].AsArray;
        Vector2 pos;
        int type;
        for (int i = StartRow; i < 16; i++)
        {
            for (int j = 0; j < NumColl - 2-2; j++)
            {
                // In Map mode StartRow is 0, so row 3, column 4 reads index 3*10+4 = 34.
                type = System.Convert.ToInt32((datas[(i-StartRow) * (NumColl - 2 -2) + j]).Value);
             
                // A value of 0 leaves the cell empty; a value v becomes colour Id v-1.
                if (type > 0)
                {
                    if (i % 2 == 0)
                    {
                        pos.x = j * BallWidth;
                    }
                    else
                    {
                        pos.x = j * BallWidth + BallWidth / 2;
                    }

                    pos.y = -i * BallHeight;

                    Balls[i, j] = GetBall(pos + InitPos);
                    Balls[i, j].IsOddRow = !(i % 2 == 0);
                    Balls[i, j].SetId(type-1, i, j);
                    Balls[i, j].GetComponent<CircleCollider2D>().enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Moves every grid ball by SpeedFallingDown times the frame time. Map mode moves Top as well;
    /// Free and Time move Follow, and once its local y passes -BallHeight it snaps back to zero and
    /// a row spawns.
    /// </summary>
    private void FallDown()
    {
        for (int i = 0; i < NumRow - 2; i++)
        {
            for (int j = 0; j < NumColl-2; j++)
            {
                if (Balls[i, j] != null)
                {
                    Balls[i, j].transform.position += (Vector3)SpeedFallingDown * Time.deltaTime;
                }
            }
        }

        if (PlayType == PlayTypes.Map)
        {
            Top.position += (Vector3) SpeedFallingDown * Time.deltaTime;
        }
        else if (PlayType == PlayTypes.Free || PlayType == PlayTypes.Time)
        {
            Follow.position += (Vector3) SpeedFallingDown * Time.deltaTime;

            if (Follow.localPosition.y < -BallHeight)
            {
                Follow.localPosition = Vector2.zero;
                ReSpawnBall();
            }
        }

        
    }

    /// <summary>
    /// Rebuilds the anchored set and the colour counts. Free and Time start each count at 1, so
    /// every pooled colour stays dealable; Map starts at 0, so only colours still anchored to row 0
    /// can be dealt. The reset covers only the first NumTypeBall Ids.
    /// </summary>
    private void CheckBallNoDown()
    {
        _ballsNoDown.Clear();
        if (PlayType == PlayTypes.Free || PlayType == PlayTypes.Time)
        {
            for (int i = 0; i < NumTypeBall; i++)
            {
                TypeBallCount[i] = 1;
            }
        }
        else
        {
            
            for (int i = 0; i < NumTypeBall; i++)
            {
                TypeBallCount[i] = 0;
            }
        }


        // Row 0 is the ceiling; flooding from each ball in it marks every ball reachable through
        // occupied neighbours.
        for (int i = 0; i < NumColl - 2; i++)
        {
            if (Balls[0, i] != null)
            {
                TypeBallCount[Balls[0, i].Id]++;
                _ballsNoDown.Add(Balls[0, i]);
                CheckNoDown(Balls[0, i]);
            }
        }
        
        // If any ball is anchored, the loaded and next balls are recoloured when their colour is
        // no longer counted.
        if (_ballsNoDown.Count > 0)
        {
            if (TypeBallCount[_firstBall.Id] == 0)
            {
                _firstBall.Id = GetTypeBall();
                _firstBall.SetId(_firstBall.Id, 0, 0);
            }
            
            if (TypeBallCount[_secondBall.Id] == 0)
            {
                _secondBall.Id = GetTypeBall();
                _secondBall.SetId(_secondBall.Id, 0, 0);
            }
        }
        else
        {
            // An empty anchored set in Map mode means the board is cleared and the level is
            // complete.
            if (PlayType == PlayTypes.Map)
            {
                int score = -1;
                // Stars from Topbar.Ins._time: up to 30 gives 3, up to 60 gives 2, anything higher
                // gives 1.
                if (Topbar.Ins._time <= 30)
                {
                    score = 3;
                }
                else if (Topbar.Ins._time<=60)
                {
                    score = 2;
                }
                else
                {
                    score = 1;
                }
                List<int> listLevels = LevelController.ReadLevel();
                // The level list is 0-based, so entry Level-1 keeps the better of its stored and
                // new stars; for example, stored 2 and new 3 saves 3.
                listLevels[PlayerPrefs.GetInt("Level") - 1] = Mathf.Max(listLevels[PlayerPrefs.GetInt("Level") - 1],score);
                // Unlocks the next level by turning its -1 into 0, for Levels below 45 only.
                if (PlayerPrefs.GetInt("Level") < 45 && listLevels[PlayerPrefs.GetInt("Level")] == -1)
                {
                    listLevels[PlayerPrefs.GetInt("Level")] = 0;
                }
                LevelController.WriteLevel(listLevels);
                _isPlaying = false;
                // Play stops at once, and the completion screen follows one second later.
                Invoke(nameof(ShowComplete),1);
            }
        }
        
        
    }

    /// <summary>
    /// Shows a full-screen ad through ManagerAds when it exists, then opens the level-complete
    /// screen 0.15 s later.
    /// </summary>
    private void ShowComplete()
    {
        if (ManagerAds.Ins)
        {
            ManagerAds.Ins.ShowFull();
        }

        Invoke(nameof(ShowComplete2),0.15f);

    }
    
    public void ShowComplete2()
    {
        GameBoard.Instance.ShowLevelComplete();    
    }
    

    /// <summary>
    /// A combo of 2, 3 or 4 plays one of three escalating sounds; a first match, at 1, plays none
    /// of them.
    /// </summary>
    private void PlayCombo()
    {
        switch (indexCombo)
        {
            case 2:
                SoundManager.Instance.PlayXCombo();
                break;
            case 3:
                SoundManager.Instance.PlayXJura();
                break;
            case 4:
                SoundManager.Instance.PlayXSuper();
                break;
        }
    }
    

    /// <summary>
    /// Called with a ball that has just been placed in the grid. Check collects the connected
    /// same-Id group starting from it; three or more are removed, scored and followed by dropping
    /// unanchored balls, while fewer count as a miss.
    /// </summary>
    public void CheckEat(BallScript ball)
    {
        lsBonus = new List<int>();
        _ballsRemove.Clear();
        _ballsRemove.Add(ball);
        Check(ball);

        if (_ballsRemove.Count >= 3)
        {
            // A successful match restarts the board's fall if it was paused.
            if (!Instance.IsMoveDown)
            {
                Instance.IsMoveDown = true;
            }
            // The combo grows with each consecutive match and is capped at 4.
            indexCombo++;
            if (indexCombo >=4)
            {
                indexCombo = 4;
            }
            PlayCombo();
            numBalleat += _ballsRemove.Count;
            foreach (var i in _ballsRemove)
            {
                if (i.BonusIndex > 0)
                {
                    lsBonus.Add(i.BonusIndex);
                }
                // The cell is nulled before the ball is recycled, so the anchor flood that follows
                // cannot reach it.
                Balls[i.Row, i.Coll] = null;
                // The alternate pop effect is used while any score multiplier is above 1.
                if (Bonus4 > 1 || Bonus2 > 1 || Bonus3 > 1)
                {
                    Effect3.Spawn(i.gameObject.transform.position);
                }
                else
                {
                    Effect.Spawn(i.gameObject.transform.position);
                }
                i.gameObject.Recycle();
            }

            // Base score by group size: 3 or 4 balls give 10, 5 to 9 give 20, and 10 or more give
            // 30.
            int score = 0;
            if (_ballsRemove.Count < 5)
            {
                score = 10;
            }
            else if (_ballsRemove.Count >= 5 && _ballsRemove.Count < 10)
            {
                score = 20;
            }
            else
            {
                score = 30;
            }
            
            // Turns on the x2, x3 or x4 badge for each bonus ball removed in this match.
            foreach (var i in lsBonus)
            {
                if (i == 2)
                {
                    x2.SetActive(true);
                }

                if (i == 3)
                {
                    x3.SetActive(true);
                }

                if (i == 4)
                {
                    x4.SetActive(true);
                }
            }
            
            // For example, a six-ball group with Bonus2 at 2 and the others at 1 scores 20 * 2 =
            // 40.
            score *= Bonus2*Bonus3*Bonus4;
            
            // Once the streak passes 20 removed balls, SetBonus may mark the loaded ball.
            if (numBalleat > 20)
            {
                SetBonus(numBalleat);
            }
            SoundManager.Instance.PlaySoundBoom();
            
            AddScore(score);
            
            // Must run after the matched cells are nulled, so the anchored set reflects the board
            // after removal.
            CheckBallNoDown();

            // Each ball not connected to row 0 falls with gravity and a random push, is destroyed
            // after one second and scores 1 point.
            int removeBall = 0;
            
            for (int i = StartRow; i < NumRow-2; i++)
            {
                for (int j = 0; j < NumColl-2; j++)
                {
                    if (Balls[i, j] != null && !_ballsNoDown.Contains(Balls[i, j]))
                    {   
                        removeBall++;
                        GameObject ballDown = Balls[i, j].gameObject;
                        Balls[i, j] = null;
                        ballDown.name = "Down";
                        ballDown.GetComponent<Rigidbody2D>().isKinematic = false;
                        ballDown.GetComponent<Rigidbody2D>().gravityScale = 2;
                        ballDown.GetComponent<CircleCollider2D>().enabled = false;
                        ballDown.GetComponent<Rigidbody2D>().AddForce(new Vector3(Random.Range(10,100),Random.Range(10,100),0));
                        Destroy(ballDown,1f);
                    }
                }
            }
            
            AddScore(removeBall );
            if (PlayType == PlayTypes.Map)
            {
                // If row 14 (offset by _rowDown in Map) is empty across its ten columns, the
                // game-over line flag is cleared and the fall resumes.
                bool isNoDown = true;
                for (int j = 0; j < 10; j++)
                {
                    if (Balls[14-_rowDown, j] != null)
                    {
                        isNoDown = false;
                        break;
                    }
                }

                if (isNoDown)
                {
                    LineGameOver.ins.isGameOver = false;
                    IsMoveDown = true;
                }
                
            }else
            {
                bool isNoDown = true;
                for (int j = 0; j < 10; j++)
                {
                    if (Balls[14, j] != null)
                    {
                        isNoDown = false;
                        break;
                    }
                }

                if (isNoDown)
                {
                    LineGameOver.ins.isGameOver = false;
                    IsMoveDown = true;
                }
                
            }
           
        }
        else
        {
            // A miss ends the streak, resetting the combo, the bonus tier and the removed-ball
            // count.
            indexCombo = 0;
            indexBallBonus = 0;
            numBalleat = 0;
            SoundManager.Instance.PlaySoundBoomFail();
        }
    }

    /// <summary>
    /// Recursive flood fill over occupied cells of any colour, adding each ball to _ballsNoDown
    /// once and counting its colour. Every ball checks left, right, straight up and straight down,
    /// plus a diagonal pair: column-1 above and below on even rows, column+1 on odd rows. The
    /// Contains test stops revisits, and the depth is bounded by the 17 by 12 playable cells.
    /// </summary>
    private void CheckNoDown(BallScript ball)
    {
        if (ball.Coll + 1 < NumColl - 2 && Balls[ball.Row, ball.Coll + 1] != null &&
            !_ballsNoDown.Contains(Balls[ball.Row, ball.Coll + 1]))
        {
            TypeBallCount[Balls[ball.Row, ball.Coll + 1].Id]++;
            _ballsNoDown.Add(Balls[ball.Row, ball.Coll + 1]);
            CheckNoDown(Balls[ball.Row, ball.Coll + 1]);
        }

        if (ball.Coll > 0 && Balls[ball.Row, ball.Coll - 1] != null &&
            !_ballsNoDown.Contains(Balls[ball.Row, ball.Coll - 1]))
        {
            TypeBallCount[Balls[ball.Row, ball.Coll - 1].Id]++;
            _ballsNoDown.Add(Balls[ball.Row, ball.Coll - 1]);
            CheckNoDown(Balls[ball.Row, ball.Coll - 1]);
        }

        if (ball.Row > 0 && Balls[ball.Row - 1, ball.Coll] != null &&
            !_ballsNoDown.Contains(Balls[ball.Row - 1, ball.Coll]))
        {
            TypeBallCount[Balls[ball.Row - 1, ball.Coll].Id]++;
            _ballsNoDown.Add(Balls[ball.Row - 1, ball.Coll]);
            CheckNoDown(Balls[ball.Row - 1, ball.Coll]);
        }
        
        if (ball.Row+1<NumRow-2 &&  Balls[ball.Row + 1, ball.Coll] != null &&
            !_ballsNoDown.Contains(Balls[ball.Row + 1, ball.Coll]))
        {
            TypeBallCount[Balls[ball.Row + 1, ball.Coll].Id]++;
            _ballsNoDown.Add(Balls[ball.Row + 1, ball.Coll]);
            CheckNoDown(Balls[ball.Row + 1, ball.Coll]);
        }

        // For example, an even-row ball at (4,3) also reaches (3,2) and (5,2); on an odd row it
        // would reach (3,4) and (5,4).
        if (!ball.IsOddRow)
        {
            if (ball.Row > StartRow && ball.Coll > 0 && Balls[ball.Row - 1, ball.Coll - 1] != null &&
                !_ballsNoDown.Contains(Balls[ball.Row - 1, ball.Coll - 1]))
            {
                TypeBallCount[Balls[ball.Row - 1, ball.Coll - 1].Id]++;
                _ballsNoDown.Add(Balls[ball.Row - 1, ball.Coll - 1]);
                CheckNoDown(Balls[ball.Row - 1, ball.Coll - 1]);
            }

            if (ball.Row+1<NumRow-2 && ball.Coll > 0 && Balls[ball.Row + 1, ball.Coll - 1] != null &&
                !_ballsNoDown.Contains(Balls[ball.Row + 1, ball.Coll - 1]))
            {
                TypeBallCount[Balls[ball.Row + 1, ball.Coll - 1].Id]++;
                _ballsNoDown.Add(Balls[ball.Row + 1, ball.Coll - 1]);
                CheckNoDown(Balls[ball.Row + 1, ball.Coll - 1]);
            }
        }
        else
        {
            if (ball.Row > StartRow && ball.Coll + 1 < NumColl - 2 && Balls[ball.Row - 1, ball.Coll + 1] != null &&
                !_ballsNoDown.Contains(Balls[ball.Row - 1, ball.Coll + 1]))
            {
                TypeBallCount[Balls[ball.Row - 1, ball.Coll + 1].Id]++;
                _ballsNoDown.Add(Balls[ball.Row - 1, ball.Coll + 1]);
                CheckNoDown(Balls[ball.Row - 1, ball.Coll + 1]);
            }

            if (ball.Row+1<NumRow-2 && ball.Coll + 1 < NumColl && Balls[ball.Row + 1, ball.Coll + 1] != null &&
                !_ballsNoDown.Contains(Balls[ball.Row + 1, ball.Coll + 1]))
            {
                TypeBallCount[Balls[ball.Row + 1, ball.Coll + 1].Id]++;
                _ballsNoDown.Add(Balls[ball.Row + 1, ball.Coll + 1]);
                CheckNoDown(Balls[ball.Row + 1, ball.Coll + 1]);
            }
        }
    }

    /// <summary>
    /// The same hex flood as CheckNoDown, but only through balls with the starting ball's Id,
    /// collecting them in _ballsRemove. Upward steps stop at StartRow, so in Free and Time the
    /// spare row 0 never joins a match.
    /// </summary>
    private void Check(BallScript ball)
    {
        if (ball.Coll + 1 < NumColl-2 && Balls[ball.Row, ball.Coll + 1] != null &&
            Balls[ball.Row, ball.Coll + 1].Id == ball.Id &&
            !_ballsRemove.Contains(Balls[ball.Row, ball.Coll + 1]))
        {
            _ballsRemove.Add(Balls[ball.Row, ball.Coll + 1]);
            Check(Balls[ball.Row, ball.Coll + 1]);
        }

        if (ball.Coll > 0 && Balls[ball.Row, ball.Coll - 1] != null &&
            Balls[ball.Row, ball.Coll - 1].Id == ball.Id &&
            !_ballsRemove.Contains(Balls[ball.Row, ball.Coll - 1]))
        {
            _ballsRemove.Add(Balls[ball.Row, ball.Coll - 1]);
            Check(Balls[ball.Row, ball.Coll - 1]);
        }

        if (ball.Row > StartRow && Balls[ball.Row - 1, ball.Coll] != null &&
            Balls[ball.Row - 1, ball.Coll].Id == ball.Id &&
            !_ballsRemove.Contains(Balls[ball.Row - 1, ball.Coll]))
        {
            _ballsRemove.Add(Balls[ball.Row - 1, ball.Coll]);
            Check(Balls[ball.Row - 1, ball.Coll]);
        }


        if (ball.Row+1<NumRow-2 && Balls[ball.Row + 1, ball.Coll] != null &&
            Balls[ball.Row + 1, ball.Coll].Id == ball.Id &&
            !_ballsRemove.Contains(Balls[ball.Row + 1, ball.Coll]))
        {
            _ballsRemove.Add(Balls[ball.Row + 1, ball.Coll]);
            Check(Balls[ball.Row + 1, ball.Coll]);
        }

        if (!ball.IsOddRow)
        {
            if (ball.Row > StartRow && ball.Coll > 0 && Balls[ball.Row - 1, ball.Coll - 1] != null &&
                Balls[ball.Row - 1, ball.Coll - 1].Id == ball.Id &&
                !_ballsRemove.Contains(Balls[ball.Row - 1, ball.Coll - 1]))
            {
                _ballsRemove.Add(Balls[ball.Row - 1, ball.Coll - 1]);
                Check(Balls[ball.Row - 1, ball.Coll - 1]);
            }

            if (ball.Row+1<NumRow-2 && ball.Coll > 0 && Balls[ball.Row + 1, ball.Coll - 1] != null &&
                Balls[ball.Row + 1, ball.Coll - 1].Id == ball.Id &&
                !_ballsRemove.Contains(Balls[ball.Row + 1, ball.Coll - 1]))
            {
                _ballsRemove.Add(Balls[ball.Row + 1, ball.Coll - 1]);
                Check(Balls[ball.Row + 1, ball.Coll - 1]);
            }
        }
        else
        {
            if (ball.Row > StartRow && ball.Coll + 1 < NumColl-2 && Balls[ball.Row - 1, ball.Coll + 1] != null &&
                Balls[ball.Row - 1, ball.Coll + 1].Id == ball.Id &&
                !_ballsRemove.Contains(Balls[ball.Row - 1, ball.Coll + 1]))
            {
                _ballsRemove.Add(Balls[ball.Row - 1, ball.Coll + 1]);
                Check(Balls[ball.Row - 1, ball.Coll + 1]);
            }

            if (ball.Row+1<NumRow-2 && ball.Coll + 1 <NumColl-2 && Balls[ball.Row + 1, ball.Coll + 1] != null &&
                Balls[ball.Row + 1, ball.Coll + 1].Id == ball.Id &&
                !_ballsRemove.Contains(Balls[ball.Row + 1, ball.Coll + 1]))
            {
                _ballsRemove.Add(Balls[ball.Row + 1, ball.Coll + 1]);
                Check(Balls[ball.Row + 1, ball.Coll + 1]);
            }
        }
    }
    
    /// <summary>
    /// Recolours the ball at row 1, column 5 and plays the pop effect there, adding the colour to
    /// the deal pool if it is new; nothing happens when that cell is empty.
    /// </summary>
    public void SetNewBall(int valueBall)
    {
        int row = 1;
        int coll = 5;
        if (Balls[row, coll] != null)
        {
            Balls[row, coll].SetId(valueBall, row, coll);
            Effect.Spawn(Balls[row, coll].transform.position);
            if (!lsNumBall.Contains(valueBall))
            {
                lsNumBall.Add(valueBall);
            }
        }
    }
    
    /// <summary>
    /// Maps the streak count to a tier: 21 to 40 is tier 1 (sprite 0, BonusIndex 2), 41 to 60 is
    /// tier 2 (BonusIndex 3), and 61 to 150 is tier 3 (BonusIndex 4). Above 150 the tier stays
    /// unchanged. A marker is added only when the tier rises, so each tier pays out once per
    /// streak.
    /// </summary>
    public void SetBonus(int numBall)
    {
        int bonus = 0;
       
        indexBallDefault = indexBallBonus;
        if (numBall > 20 && numBall <= 40)
        {
            bonus = 0;
            indexBallBonus = 1;
        }
        else if (numBall > 40 && numBall <= 60)
        {
            bonus = 1;
            indexBallBonus = 2;
        }
        else if (numBall > 60 && numBall <= 150)
        {
            bonus = 2;
            indexBallBonus = 3;
        }

        // For example, a streak rising from 30 to 45 moves the tier from 1 to 2, so the loaded
        // ball gets BonusIndex 3 and sprite 1.
        if (indexBallBonus > indexBallDefault)
        {
            _firstBall.BonusIndex = bonus + 2;
            GameObject x = Bonus.Spawn();
            x.GetComponentInChildren<SpriteRenderer>().sprite = BonusSprite[bonus];
            // Parenting the marker to the loaded ball makes it travel with the ball when it is
            // fired.
            x.transform.SetParent(_firstBall.transform);
            x.transform.localPosition = Vector3.zero;
        }
    }

    private void ResetBonus()
    {
        PlayerPrefs.SetInt("Score",0);
    }
    

    /// <summary>
    /// The running score lives in PlayerPrefs under "Score", and the label is refreshed after each
    /// addition.
    /// </summary>
    private void AddScore(int score)
    {
        PlayerPrefs.SetInt("Score", PlayerPrefs.GetInt("Score") + score);

        TopBar.Score.text = GetScore().ToString();
    }

    /// <summary>
    /// The key joins the play type, the colour count and the Level, so each combination keeps its
    /// own best score.
    /// </summary>
    public int GetBestScore()
    {
        return PlayerPrefs.GetInt("Best-" + (int) PlayType + "-" + NumTypeBall+ "-"+Level());
    }

    public void AddBestScore(int best)
    {
        PlayerPrefs.SetInt("Best-" + (int) PlayType + "-" + NumTypeBall+ "-"+Level(), best);
    }

    public int GetScore()
    {
        return PlayerPrefs.GetInt("Score");
    }

    /// <summary>
    /// The stored level defaults to 1 when none has been saved.
    /// </summary>
    public int Level()
    {
        return PlayerPrefs.GetInt("Level",1);
    }

    public void Level(int level)
    {
        PlayerPrefs.SetInt("Level",level);
    }
}
