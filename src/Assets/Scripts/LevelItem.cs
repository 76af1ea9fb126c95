/*
 * Sets up one level-select button. SetInfor turns the zero-based index into a one-based level and
 * picks the sprite and stars from numStar: zero means open with no stars, positive means open with
 * stars, negative means locked. Start hooks the click to LevelClick. LevelClick acts only on open
 * levels: it stores play mode 3 and the level in PlayerPrefs and loads the game scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LevelItem : MonoBehaviour {
    public List<GameObject> Stars;

    int _level;
    bool _isOpen;

	// Use this for initialization
	void Start () {
        GetComponent<Button>().onClick.AddListener(LevelClick);
	}

    public void SetInfor(int level, int numStar)
    {
        // Index 4 becomes level 5, shown as "05".
        level++;
        name = level.ToString();
        _level = level;
        if (numStar == 0)
        {
            _isOpen = true;
            GetComponent<Image>().sprite = LevelController.Instance.ImgOpen;
            transform.GetChild(0).gameObject.SetActive(false);
            SetStar(0);
        }
        else if (numStar > 0)
        {
            _isOpen = true;
            GetComponent<Image>().sprite = LevelController.Instance.ImgOn;
            SetStar(numStar);

            transform.GetChild(0).GetComponent<Text>().text = level.ToString("00");
        }
        else
        {
            _isOpen = false;
            GetComponent<Image>().sprite = LevelController.Instance.ImgLock;
            SetStar(0);
            transform.GetChild(0).GetComponent<Text>().text = level.ToString("00");
        }

    }

    void SetStar(int numStar)
    {
        // Hides stars from numStar up to 2; numStar 1 hides Stars[1] and Stars[2].
        for(int i = numStar; i < 3; i++)
        {
            Stars[i].SetActive(false);
        }
    }

    #region Has

    void LevelClick()
    {
        if (_isOpen)
        {
            PlayerPrefs.SetInt("TypePlay", 3);
            PlayerPrefs.SetInt("Level", _level);
            Application.LoadLevel("GameScenes");
        }
    }
    #endregion


}
