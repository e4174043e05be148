/*
 * Hides this window and reopens the main menu through its Show method.
 */
using UnityEngine;
using TMPro;

public class GameCompleteWindow : MonoBehaviour
{
    public TextMeshProUGUI StatsText;

    public void OnClickPlayAgain()
    {
        gameObject.SetActive(false);
        WindowManager.Instance.mainMenu.Show();
    }
}
