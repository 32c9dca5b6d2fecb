/*
 * Spawns the bet controller's desk, starts a single game with true, then destroys this dialog.
 */
using UnityEngine;

public class FirstPlayDialogController : MonoBehaviour {
  public void On_click()
  {
    GameObject desk = (GameObject)Instantiate(Controllers.setBetController.GameDesk);
    desk.GetComponent<DeskController>().StartSingleGame(true);

    Destroy(gameObject);
  }
}
