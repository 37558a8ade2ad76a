/*
 * Moves Plate entities on the main belt every frame at Speed, or at VipSpeed when that is above 1,
 * and scrolls the belt texture to match. On a DownToUp belt, plates with MainConveyorFlag set move
 * toward targetPos. On a horizontal belt, each plate moves in x toward the position of its
 * customer index. A plate that arrives is removed and announced with PlateGotTargetEvent: type 0
 * for vertical, 1 for horizontal. QueuePlate admits a plate only when no listed plate lies within
 * the minimum gap in y, then slides it to x = 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameFramework;
using System.Linq;
using GameFramework.Event;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
	public class MainConveyor : ConveyorBase
	{
		/// <summary>
		/// Created in Start, so QueuePlate and OnDestroy rely on Start having run;
		/// PutPlateToHorConveyor checks for null instead.
		/// </summary>
		List<Plate> plates;
		Vector3 targetPos;
		float PlateMinGap = 1f;
		float PlateGetInDuration = 0.12f;

		public MainConveyor()
		{
		}

		protected override void Start()
		{
			base.Start();
			Speed = BurgerUtility.BurgerConveyorSpeed();
			// BurgerGap is in hundredths. Example: 100 gives a gap of 1 unit.
			PlateMinGap = BurgerUtility.BurgerGap() / 100f;
            plates = new List<Plate>(20);
		}

		public void UpdateSpeedAndGap()
		{
			Speed = BurgerUtility.BurgerConveyorSpeed();
			PlateMinGap = BurgerUtility.BurgerGap() / 100f;
		}

		public void SetTargetPosition(Vector3 pos)
		{
			targetPos = pos;
		}

		/// <summary>
		/// The plate is listed immediately, so QueuePlate's gap check already sees it. The false
		/// flag keeps the DownToUp branch of Update from moving it while x lerps to 0. Example:
		/// starting at x = -2, it is at -1 after 0.06 s, then snaps to 0.
		/// </summary>
		IEnumerator GetPlateIn(Plate plate)
		{
			plate.MainConveyorFlag = false;
			plates.Add(plate);

			float time = 0;
			float orgx = plate.transform.position.x;
			while (time < PlateGetInDuration)
			{
				time += Time.deltaTime;
				float x = Mathf.Lerp(orgx, 0, time / PlateGetInDuration);
				plate.transform.position = new Vector3(x, plate.transform.position.y, plate.transform.position.z);
				yield return new WaitForEndOfFrame();
			}
			plate.transform.position = new Vector3(0, plate.transform.position.y, plate.transform.position.z);
			plate.MainConveyorFlag = true;
		}
	
		public void PutPlateToHorConveyor(Plate plate)
		{
			if (plates != null)
			{
			    // Adds the plate without moving it or setting its flag; the horizontal branch of
			    // Update does not read the flag.
			    plates.Add(plate);
			}
		}

		// 返回是否可以放下盘子，因为后边的盘子可能会头插队
		public bool QueuePlate(Plate plate, bool ignoreDistance=false)
		{
			if (ignoreDistance)
			{
				plates.Add(plate);
				// Skips the gap check entirely: the plate is placed at x = 0 and becomes movable
				// at once.
				plate.transform.position = new Vector3(0, plate.transform.position.y, plate.transform.position.z);
				plate.MainConveyorFlag = true;
				return true;
			}
			
			float posY = plate.transform.position.y;
			float delta = (VipSpeed > 1f ? VipSpeed : Speed) * Time.fixedDeltaTime;
			// Example: Speed 2 and a fixed step of 0.02 give delta 0.04 and distance 0.04 * 0.12 +
			// 0.01 = 0.0148. With gap 1, any plate whose y lies strictly between posY - 0.9852 and
			// posY + 0.9852 blocks this one.
			float distance = delta * PlateGetInDuration + 0.01f;
			if (plates.Count == 0)
			{
				StartCoroutine(GetPlateIn(plate));
				return true;
			}
			
			IEnumerable<Plate> sameY = plates.Where(p => {
				return p.transform.position.y < posY - distance + PlateMinGap && p.transform.position.y > posY + distance - PlateMinGap;
			});

			if (sameY != null && sameY.Count() > 0)
			{
  				return false;
			}
			else
			{
				StartCoroutine(GetPlateIn(plate));
				return true;
			}
		}

		void OnDestroy()
		{
			foreach (var item in plates)
			{
				if (GameEntry.Entity.GetEntity(item.Id) != null)
				{
					GameEntry.Entity.HideEntity(item.Id);
				}	
			}
			plates.Clear();
		}

		void Update()
		{
			if (GameEntry.Base.IsGamePaused)
				return;

			SpriteRenderer sr = GetComponent<SpriteRenderer>();
			// Speed is in units per second, scaled by the frame's time.
			float delta = (VipSpeed > 1f ? VipSpeed : Speed) * Time.deltaTime;

			if (Direction == ConveyorDirection.DownToUp)
			{
				sr.material.mainTextureOffset -= new Vector2(0, delta / 0.6f);

				Plate arrivalPlate = null;
				foreach (Plate p in plates)
				{
				    if (!p.MainConveyorFlag) 
				    {
				        continue;
				    }

					p.transform.position = Vector3.MoveTowards(p.transform.position, targetPos, delta);
					// Only the last plate found arriving in a pass is recorded, so at most one
					// plate leaves per frame. Another arrived plate stays at targetPos and is
					// caught on a later frame.
					if (Mathf.Abs(p.transform.position.y - targetPos.y) < 0.0001f)
					{
						arrivalPlate = p;
					}
				}

				if (arrivalPlate != null)
				{
					plates.Remove(arrivalPlate);
					PlateGotTargetEvent ptrg = ReferencePool.Acquire<PlateGotTargetEvent>();
					ptrg.EventType = 0;
					ptrg.Plate = arrivalPlate;
					GameEntry.Event.Fire(this, ptrg);
				}
			}
			else
			{

				if (Direction == ConveyorDirection.LeftToRight)
				{
					sr.material.mainTextureOffset -= new Vector2(delta / 0.6f, 0);
				}
				else
				{
					sr.material.mainTextureOffset += new Vector2(delta / 0.6f, 0);
				}

				Plate arrivalPlate = null;
				foreach (Plate p in plates)
				{
					int index = p.GetCustomerIndex();
					// The horizontal destination comes from the plate's customer index; y and z
					// are kept.
					float pos = BurgerUtility.CustomerIndexToPos(index);
					Vector3 dst = p.transform.position;
					dst.x = pos;
					p.transform.position = Vector3.MoveTowards(p.transform.position, dst, delta);
					if (Mathf.Abs(p.transform.position.x - dst.x) < 0.001f)
					{
						arrivalPlate = p;
					}
				}

				if (arrivalPlate != null)
				{
					plates.Remove(arrivalPlate);
					PlateGotTargetEvent ptrg = ReferencePool.Acquire<PlateGotTargetEvent>();
					// Type 1 marks arrival on the horizontal belt; the vertical branch uses 0.
					ptrg.EventType = 1;
					ptrg.Plate = arrivalPlate;
					GameEntry.Event.Fire(this, ptrg);
				}
			}
		}
	}
}
