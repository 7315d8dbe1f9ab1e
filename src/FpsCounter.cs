/*
 * Counts frames and, four times a second, shows that count scaled to frames per second in a UI
 * text.
 */
using UnityEngine;
using UnityEngine.UI;

public class FpsCounter : MonoBehaviour
{
	public Text fpsText;
	private int frameCount = 0;
	private float nextUpdate = 0;
	private float fps = 0;
	private float updateRate = 4;
    
	void Start(){
		nextUpdate = Time.time;
	}
    
	void Update() {
		frameCount++;
		if (Time.time > nextUpdate){
			nextUpdate += 1/updateRate;
			// Frames in one quarter-second window times 4, so 15 frames shows as 60.
			fps = frameCount * updateRate;
			frameCount = 0;
			fpsText.text = "fps: " + fps;
		}
	}
}
