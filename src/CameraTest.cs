/*
 * Sizes an orthographic camera at start so a fixed target width fits the screen; e.g. 750 on
 * 1500x3000 at 20 gives 37.5.
 */
using UnityEngine;

public class CameraTest : MonoBehaviour {
    public Camera cam;
    public float targetWidth = 750f;
    public float pixelPerUnits = 20;

	// Use this for initialization
	void Start () {
        float screenWidth = (float)Screen.width;
        int width = Mathf.RoundToInt(targetWidth / screenWidth * Screen.height);
        cam.orthographicSize = (((float)width / pixelPerUnits) / 2f);
    }
}
