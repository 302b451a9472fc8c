/*
 * Loads the "Menus" scene when Done is called.
 */
using UnityEngine.SceneManagement;

public class SelraLorSplash : UnityEngine.MonoBehaviour
{
	public void Done()
	{
		SceneManager.LoadScene("Menus");
	}
}
