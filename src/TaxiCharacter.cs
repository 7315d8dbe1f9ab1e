using System;
using System.Collections;
using Spine.Unity;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// A taxi passenger. It waits on the pavement (or at a highway spot), walks to the car, says where
/// to go and rides hidden in the car; at the drop-off it walks off, says goodbye and goes back to
/// the pool.
/// </summary>
public class TaxiCharacter : MonoBehaviour
{
	/// <summary>
	/// Chooses the voice.
	/// </summary>
	public enum CharacterType
	{
		Man,
		Woman
	}

	[SerializeField] private SkeletonAnimation animationController;
	[SerializeField] private string idleAnimation = "Idle";
	[SerializeField] private string walkAnimation = "walk_1_main";
	[SerializeField] private float walkSpeed = 3f;
	[SerializeField] private float doorTime = 0.5f;
	/// <summary>
	/// How far to the car's right the passenger walks when getting out.
	/// </summary>
	[SerializeField] private float exitDistance = 4f;
	/// <summary>
	/// Time after leaving before going back to the pool, while the screen fades.
	/// </summary>
	[SerializeField] private float leaveTime = 1f;

	public Action<TaxiCharacter> OnReturnToPool;

	private CharacterType type;
	private CarController carController;

	public void InitializeCharacterOnCity(Vector3 positionToPlace, CarController car)
	{
		Place(positionToPlace, null, car);
	}

	/// <summary>
	/// The passenger stays attached to the highway spot until it walks to the car.
	/// </summary>
	public void InitializeCharacterOnHighway(Transform placeToPut, CarController car)
	{
		Place(placeToPut.position, placeToPut, car);
	}

	private void Place(Vector3 position, Transform parent, CarController car)
	{
		carController = car;
		type = (CharacterType)Random.Range(0, 2);
		transform.SetParent(parent);
		transform.position = position;
		gameObject.SetActive(true);
		SetAnimation(idleAnimation);
	}

	public void EnterCar()
	{
		StartCoroutine(EnterCarCoroutine());
	}

	public void DevEnterCar(CharacterType characterType)
	{
		type = characterType;
		EnterCar();
	}

	private IEnumerator EnterCarCoroutine()
	{
		transform.SetParent(null);
		yield return WalkTo(carController.transformRef.position);
		Game.AudioHandler.PlayOpenDoorSound();
		yield return new WaitForSeconds(doorTime);
		Game.AudioHandler.PlayCloseDoorSound();
		Game.AudioHandler.PlayTaxiDestinationPhrase(MissionsController.instance.currentDestinationDistrict, type == CharacterType.Man);
		// Rides along hidden until ExitCar.
		transform.SetParent(carController.transformRef);
		TaxiCutsceneController.instance.OnCharacterSat();
		gameObject.SetActive(false);
	}

	/// <summary>
	/// The passenger must be active; TaxiCutsceneController activates it first.
	/// </summary>
	public void ExitCar()
	{
		StartCoroutine(ExitCarCoroutine());
	}

	private IEnumerator ExitCarCoroutine()
	{
		transform.SetParent(null);
		transform.position = carController.transformRef.position;
		Game.AudioHandler.PlayOpenDoorSound();
		yield return WalkTo(carController.transformRef.position + carController.transformRef.right * exitDistance);
		Game.AudioHandler.PlayCloseDoorSound();
		Game.AudioHandler.PlayTaxiCustomerFinalPhrase(type == CharacterType.Man);
		TaxiCutsceneController.instance.OnCharacterGetOut();
		yield return new WaitForSeconds(leaveTime);
		ReturnToPool();
	}

	private IEnumerator WalkTo(Vector3 target)
	{
		target.y = transform.position.y;
		SetAnimation(walkAnimation);
		animationController.skeleton.flipX = target.x < transform.position.x;
		while (transform.position != target)
		{
			transform.position = Vector3.MoveTowards(transform.position, target, walkSpeed * Time.deltaTime);
			yield return null;
		}
		SetAnimation(idleAnimation);
	}

	public void ReturnToPool()
	{
		StopAllCoroutines();
		if (OnReturnToPool != null)
			OnReturnToPool(this);
	}

	private void SetAnimation(string animationName)
	{
		animationController.state.SetAnimation(0, animationName, true);
	}
}
