/*
 * Holds two flags, done and showLoading, that the public methods set to true.
 */
using UnityEngine;

public class Splash1 : MonoBehaviour
{
    public bool done;
    public bool showLoading;

    public void ShowLoading() {
        this.showLoading = true;
    }

    public void Done() {
        this.done = true;
    }
}
