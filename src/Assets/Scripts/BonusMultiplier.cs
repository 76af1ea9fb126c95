using UnityEngine;

// on x2, x3 and x4: while its object shows, the matching bonus of ManagerController multiplies the score
public class BonusMultiplier : MonoBehaviour
{
    public int Value;
    public float ShowTime;

    void OnEnable()
    {
        SetBonus(Value);
        Invoke("Hide", ShowTime);
    }

    void Hide()
    {
        SetBonus(1);
        gameObject.SetActive(false);
    }

    void SetBonus(int bonus)
    {
        if (Value == 2)
        {
            ManagerController.Instance.Bonus2 = bonus;
        }
        else if (Value == 3)
        {
            ManagerController.Instance.Bonus3 = bonus;
        }
        else
        {
            ManagerController.Instance.Bonus4 = bonus;
        }
    }
}
