/*
 * Shows a floating damage number that jumps from a hit position in a random horizontal direction
 * and falls under gravity. CreateObject instantiates the prefab and calls Initialize. Initialize
 * sets the text, the launch velocity and the floor height, then starts a coroutine. Each frame the
 * coroutine moves the object by one simulation step, and it destroys the object once it falls to
 * the floor height.
 */
using System.Collections;
using Infrastructure;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

namespace RalsaNo
{
	public class DamageDisplayNumberScript : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI number;

		protected Vector3 velocity;
		protected float floorHeight;
		protected float gravity;

		public static DamageDisplayNumberScript CreateObject(WorldPosition pos, int damage)
		{
			var prefab = ResourceLoader<DamageDisplayNumberScript>.GetResource("Prefabs/Markers", "DamageNumberPrefab");
			var inst = Instantiate(prefab);
			inst.name = "damage-number";
			// Copies the prefab's scale onto the instance explicitly.
			inst.transform.localScale = prefab.transform.localScale;
			inst.Initialize(pos, damage);
			return inst;
		}

		public void Initialize(WorldPosition pos, int damage)
		{
			// Shown as a negative number: damage 25 gives "-25". With the "#" format, damage 0
			// gives an empty string.
			number.text = (-damage).ToString("#");
			// A random yaw turns the forward vector, giving a horizontal speed of
			// DamageNumberSpeedX in any direction. The upward start speed is added next.
			velocity = Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.up) * Vector3.forward * GameConfig.DamageNumberSpeedX;
			velocity += Vector3.up * GameConfig.DamageNumberStartSpeedY;
			floorHeight = SystemsManager.Instance.MapManager.DisplayedMap.FloorHeightManager.GetHeight(pos.ToGridPosition());
			gravity = GameConfig.DamageNumberGravity;
			// Starts DamageNumberHeight above the floor of the cell under pos. If that offset is
			// not positive, the coroutine loop never runs and the object is destroyed at once.
			transform.position = pos.ToVector3(floorHeight + GameConfig.DamageNumberHeight);
			StartCoroutine(DamageCoroutine());
		}
		
		protected IEnumerator DamageCoroutine()
		{
			while (transform.position.y > floorHeight)
			{
				transform.position += velocity * TimeManager.SimulationFrameTime;
				// Gravity lowers only the vertical speed. The horizontal drift stays constant
				// until the object is destroyed.
				velocity = new Vector3(velocity.x, velocity.y - gravity * TimeManager.SimulationFrameTime, velocity.z);
				yield return null;
			}

			Destroy(gameObject);
		}
	}
}
