// Stand-in for Unity's Camera: Camera.main and a plain top-down projection (looking down -y,
// screen x along world x, screen y along world z) with a fixed scale.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		private static readonly List<Camera> cameras = new List<Camera>();

		/// <summary>Screen pixels per world unit.</summary>
		private const float PixelsPerUnit = 20f;

		static Camera()
		{
			Host.OnReset += cameras.Clear;
		}

		/// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera camera in cameras)
					if (camera != null && camera.isActiveAndEnabled && camera.tag == "MainCamera")
						return camera;
				return null;
			}
		}

		void Awake()
		{
			cameras.Add(this);
		}

		void OnDestroy()
		{
			cameras.Remove(this);
		}

		/// <summary>Pixels from the bottom-left corner; z is the depth below the camera.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 eye = transform.position;
			return new Vector3((position.x - eye.x) * PixelsPerUnit + Screen.width / 2f,
				(position.z - eye.z) * PixelsPerUnit + Screen.height / 2f,
				eye.y - position.y);
		}
	}
}
