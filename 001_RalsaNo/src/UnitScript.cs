/*
 * Displays a unit and gives it a random scale once on Initialize. Each Simulate call drives the
 * animator's "Moving" flag from whether the horizontal position changed since the last call, and
 * copies the unit's rotation. HideIfInFog hides the unit where the display manager reports it not
 * visible, unless the camera has fog of war removed.
 */
namespace RalsaNo;

using Infrastructure;
using UnityEngine;
using Random = UnityEngine.Random;

public class UnitScript : MapEntityScript, IClickableMapScript
{
	[SerializeField]
	protected Animator unitAnimator;

	protected IUnitDisplayInstance unitDisplay;

	protected UnitDisplayManager unitDisplayManager;

	protected Vector3 lastPos;
	protected bool wasMoving;

	protected Unit Unit
	{
		get { return (Unit) entity; }
	}

	public virtual void Initialize(IUnitDisplayInstance unitDisplay, Unit unit, UnitDisplayManager unitDisplayManager)
	{
		base.Initialize(unitDisplay, unit);
		this.unitDisplay = unitDisplay;
		this.unitDisplayManager = unitDisplayManager;

		// The scale factor is drawn between SizeRandom.x and SizeRandom.y and multiplies the
		// prefab's scale.
		var size = Random.Range(unit.Type.SizeRandom.x, unit.Type.SizeRandom.y);
		transform.localScale *= size;

		lastPos = unitDisplay.PrefabPosition;
		// Height is zeroed here and in Simulate, so only horizontal movement counts.
		lastPos.y = 0;

		Register();
	}

	public void HideIfInFog()
	{
		if (CameraScript.Instance.RemoveFogOfWar)
		{
			gameObject.SetActive(true);
			return;
		}
		gameObject.SetActive(unitDisplayManager.IsUnitVisible(unitDisplay.WorldPosition));
	}

	public virtual void Simulate(float deltaTime, float unscaledTime)
	{
		if (unitDisplay == null || Unit == null)
			return;

		// A hidden unit returns early, so lastPos is not updated while it is hidden.
		if (!gameObject.activeSelf)
			return;

		var pos = transform.position;
		pos.y = 0;
		if (gameObject.activeInHierarchy)
		{
			var movable = lastPos != pos;

			if (unitAnimator != null)
			{
				// The flag is only written when the moving state changes, not on every call.
				if (!wasMoving && movable)
					unitAnimator.SetBool ("Moving", true);
				else if (wasMoving && !movable)
					unitAnimator.SetBool ("Moving", false);
			}

			transform.eulerAngles = Unit.EulerAngles;

			lastPos = pos;
			wasMoving = movable;
		}
	}
}
