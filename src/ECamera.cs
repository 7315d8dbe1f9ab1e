/*
 * A serializable pair of a camera and a flag marking it as a GUI camera.
 */
using UnityEngine;

[System.Serializable]
public class ECamera {
	public Camera camera;
	public bool guiCamera;
	
	public ECamera (Camera cam, bool gui){
		this.camera = cam;
		this.guiCamera = gui;
	}
}
