using UnityEngine;

/// <summary>
/// The city characters under one container: hides and shows them all, and each frame updates
/// the ones that are rendered.
/// </summary>
public class CharactersController : MonoBehaviour
{
	public static CharactersController instance;

	[SerializeField] private Transform charactersContainer;

	private IRenderableObject[] renderableObjects;

	private void Awake()
	{
		instance = this;
	}

	private void Start()
	{
		renderableObjects = charactersContainer.GetComponentsInChildren<IRenderableObject>(true);
	}

	private void Update()
	{
		if (!charactersContainer.gameObject.activeInHierarchy)
			return;
		foreach (IRenderableObject renderable in renderableObjects)
		{
			if (renderable.IsObjectRendered())
				renderable.UpdateRenderableObject();
		}
	}

	public void DisableCharacters()
	{
		charactersContainer.gameObject.SetActive(false);
	}

	public void EnableCharacters()
	{
		charactersContainer.gameObject.SetActive(true);
	}

	/// <summary>
	/// Euler angles facing the direction (north 0, east 90 degrees about y).
	/// </summary>
	public Vector3 GetRotationForDirection(Direction direction)
	{
		return new Vector3(0, CarController.GetAngle(direction), 0);
	}
}
