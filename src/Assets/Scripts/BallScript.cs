/*
 * Settles a shot ball into the manager's hexagonal grid of Balls. Only the manager's FlyingBall
 * reacts, and only while IsMoving. A wall flips its horizontal velocity. A grid ball or the top
 * yields candidate cells, and TryCell keeps the nearest empty one. The ball then snaps there, is
 * stored and renamed, clears IsMoving and is passed to CheckEat.
 */
using UnityEngine;

public class BallScript : MonoBehaviour
{
    public int Id;
    public int Row;
    public int Coll;
    public bool IsOddRow;
    public int BonusIndex;

    private float _nearest;
    private int _row;
    private int _coll;
    private bool _isOddRow;
    private Vector2 _pos;

    void OnEnable()
    {
        // a ball taken again from the pool keeps no bonus mark from its last life
        BonusIndex = 0;
        if (transform.childCount > 0)
        {
            transform.GetChild(0).gameObject.Recycle();
        }
    }

    public void SetId(int id, int row, int coll)
    {
        Id = id;
        Row = row;
        Coll = coll;
        GetComponent<SpriteRenderer>().sprite = ManagerController.Instance.BallImgs[id];
        SetName();
    }

    public void SetName()
    {
        name = "Ball " + Row + "-" + Coll;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        ManagerController manager = ManagerController.Instance;
        if (manager.FlyingBall != this || !manager.IsMoving)
        {
            return;
        }
        Rigidbody2D body = GetComponent<Rigidbody2D>();
        if (other.tag == "Wall")
        {
            body.velocity = new Vector2(-body.velocity.x, body.velocity.y);
            return;
        }
        BallScript ball = other.GetComponent<BallScript>();
        _nearest = float.MaxValue;
        // The hit ball counts only if Balls still holds it at its own Row and Coll, so a ball that
        // is no longer in the grid offers no cells.
        if (ball != null && manager.Balls[ball.Row, ball.Coll] == ball)
        {
            // the six neighbours in the order of Directs: right, up right, up left, left, down left, down right
            for (int k = 0; k < 6; k++)
            {
                // Neighbour rows are shifted half a ball by IsOddRow. From row 3, column 4 of an
                // even row, up right (k 1) is row 2, column 4 and up left (k 2) is row 2, column
                // 3. From an odd row they are columns 5 and 4.
                int row = ball.Row + (k == 1 || k == 2 ? -1 : k > 3 ? 1 : 0);
                int coll = ball.Coll + (k == 0 ? 1 : k == 3 ? -1 : (ball.IsOddRow ? 1 : 0) - (k == 2 || k == 4 ? 1 : 0));
                TryCell(row, coll, row == ball.Row ? ball.IsOddRow : !ball.IsOddRow, (Vector2)ball.transform.position + manager.Directs[k]);
            }
        }
        else if (other.transform == manager.Top)
        {
            for (int coll = 0; coll < 10; coll++)
            {
                // Against the top, every column of row 0 is a candidate, offset by half a ball
                // when the manager's IsOddRow is set.
                TryCell(0, coll, manager.IsOddRow, manager.InitPos + new Vector2(coll * manager.BallWidth + (manager.IsOddRow ? manager.BallWidth / 2 : 0), 0));
            }
        }
        // No free cell is in reach, so the ball flies on.
        if (_nearest == float.MaxValue)
        {
            return;
        }
        body.velocity = Vector2.zero;
        body.isKinematic = true;
        transform.position = _pos;
        IsOddRow = _isOddRow;
        manager.Balls[_row, _coll] = this;
        SetId(Id, _row, _coll);
        manager.IsMoving = false;
        manager.CheckEat(this);
    }

    // keeps the empty cell nearest to the ball
    private void TryCell(int row, int coll, bool isOddRow, Vector2 pos)
    {
        float distance = (pos - (Vector2)transform.position).magnitude;
        // Rows run only up to NumRow - 3 and columns from 0 to 9. On an equal distance the cell
        // tried first is kept.
        if (row >= 0 && row <= ManagerController.NumRow - 3 && coll >= 0 && coll < 10 &&
            ManagerController.Instance.Balls[row, coll] == null && distance < _nearest)
        {
            _nearest = distance;
            _row = row;
            _coll = coll;
            _isOddRow = isOddRow;
            _pos = pos;
        }
    }
}
