/*
 * PrePutResource lays ingredient entities in a row just off the belt's entry end and derives
 * per-step speeds from row length and making time. Each ingredient's sprite load calls
 * ChildResLoaded, and when all have loaded the belt enters a pre-move phase at a fixed step.
 * FixedUpdate drives TextureAnimate while moving or pre-moving. After the lead item nears
 * targetPos, FixedUpdate waits 15 steps before normal moving. In normal moving, each lead item
 * that reaches targetPos is hidden and reported with HRGotEndPoint. A tap inside the
 * belt-plus-workstation area calls SpeedUp, which sets clicked for a data-table duration.
 */
using GameFramework.ObjectPool;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameFramework;
using GameFramework.Event;
using UnityEngine.EventSystems;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
	/// <summary>
	/// Side conveyor that carries a list of ingredient entities to targetPos, hides each as it
	/// arrives, and speeds up for a while when tapped.
	/// </summary>
	public class LineConveyor : ConveyorBase
	{
		/// <summary>
		/// Pairs of entity id (First) and resource type id (Second). This is the list object handed
		/// to PrePutResource, and RemoveFirstRes shrinks it from the front.
		/// </summary>
		List<Pair<int, int>> mChildList;
		bool moving;
		Vector3 targetPos;
		/// <summary>
		/// Number of sprite loads reported since the last PrePutResource; compared with the list
		/// count in ChildResLoaded.
		/// </summary>
		int resCnt;
		/// <summary>
		/// Spacing between queued items, and also how far targetPos sits inside the belt's exit
		/// edge.
		/// </summary>
		float resWidth = 0.75f;
		float clickedSpeed;
		bool clicked;
		bool preMoving;
		bool delay;
		int movingDelayCnt;
		/// <summary>
		/// Per-step speed used while VipSpeed is above 1, taken from the making time of the VIP
		/// customer row.
		/// </summary>
		float vipSp;

		Coroutine speedCor;

		public float WorkStationWidth
		{
			get;
			set;
		}

		public float WorkStationHeight
		{
			get;
			set;
		}

		protected override void Start()
		{
			moving = false;
			// Provisional value only; PrePutResource recomputes it once Speed is derived from the
			// row.
			clickedSpeed = BurgerUtility.OperationSpeedUp() * Speed;
			preMoving = false;
			clicked = false;
			movingDelayCnt = 0;
			delay = false;
			vipSp = 1;

			base.Start();
		}

		public override ConveyorDirection Direction
		{
			get
			{
				return base.Direction;
			}

			set
			{
				base.Direction = value;
				SpriteRenderer sr = GetComponent<SpriteRenderer>();
				if (value == ConveyorDirection.LeftToRight)
				{
					// Example: sprite width 4 and resWidth 0.75 put targetPos 2 - 0.375 = 1.625
					// right of centre and 0.2 below. targetPos changes only here, so Direction
					// must be assigned after the sprite has its size.
					targetPos = transform.position + new Vector3(sr.size.x * 0.5f - resWidth * 0.5f, -0.2f, 0f);
				}
				else
				{
					targetPos = transform.position - new Vector3(sr.size.x * 0.5f - resWidth * 0.5f, 0.2f, 0f);
				}
			}
		}

		private void OnDestroy()
		{
			if (mChildList != null)
			{
				foreach (var item in mChildList)
				{
					if (GameEntry.Entity.GetEntity(item.First) != null)
					{
						GameEntry.Entity.HideEntity(item.First);
					}
				}
			}
		}

		public void PrePutResource(List<Pair<int, int>> items, float makingTime)
		{
			// Resetting the count and stopping movement means a new batch waits for all of its own
			// sprite loads.
			resCnt = 0;
			mChildList = items;

			moving = false;
			float distance = 0;
			SpriteRenderer sr = GetComponent<SpriteRenderer>();
			if (Direction == ConveyorDirection.LeftToRight)
			{
				// The first item starts one item width past the left edge, and each later one sits
				// a further resWidth left, so mChildList[0] leads.
				Vector3 pos = transform.position + new Vector3(-sr.size.x / 2 - resWidth, -0.2f, 0);
				
				foreach (Pair<int, int> item in mChildList)
				{
					PutResource(item.First, item.Second, pos);
					pos -= new Vector3(resWidth, 0, 0);
					distance += resWidth;
				}
			}
			else
			{
				Vector3 pos = transform.position + new Vector3(sr.size.x / 2 + resWidth, -0.2f, 0);
				foreach (Pair<int, int> item in mChildList)
				{
					PutResource(item.First, item.Second, pos);
					pos += new Vector3(resWidth, 0, 0);
					distance += resWidth;
				}
			}

			// Per-FixedUpdate step. Example: 4 items give distance 3.0; with makingTime 5 that is
			// 3 / 5 / 60 = 0.01 units per step, so the row covers its length in about 300 steps.
			Speed = distance / makingTime / 60;

			var vipCus = GameEntry.DataTable.GetDataTable<DRCustomer>().GetDataRows(p => {
				return p.IsVip;
			}).FirstOrDefault();

			// Uses the making time of the first customer row flagged IsVip, with the same formula
			// as Speed.
			vipSp = distance / vipCus.MakingTime / 60;

			clickedSpeed = BurgerUtility.OperationSpeedUp() * Speed;
			// Caps the tap speed at twice the row length per 60 steps. Example: distance 3.0 gives
			// a cap of 0.1 per step.
			float maxSpeed = 2 * distance / 60;
			if (clickedSpeed > maxSpeed)
			{
				clickedSpeed = maxSpeed;
			}
		}

		void PutResource(int entityId, int resTypeId, Vector3 position)
		{
			HamburgResourceDataBase resData = new HamburgResourceDataBase(entityId, resTypeId, 0);

			resData.Position = position;
			resData.Conveyor = this;
			GameEntry.Entity.ShowHamburgResource(resData);
		}

		public void ChildResLoaded()
		{
			resCnt++;
			// Only the load that brings the count equal to the list size starts the pre-move;
			// earlier loads just count.
			if (resCnt == mChildList.Count) {
				preMoving = true;
				moving = false;
			}
		}

		void TextureAnimate()
		{
			SpriteRenderer sr = GetComponent<SpriteRenderer>();

            // Pre-move always uses the fixed 0.25 step. Otherwise the VIP speed outranks the tap
            // speed, and clicked applies only when VipSpeed is at most 1.
            float sp = VipSpeed > 1f ? vipSp : Speed;
            if (preMoving) {
                sp = 0.25f;
            } else if (VipSpeed <= 1f && clicked) {
                sp = clickedSpeed;
            }

			if (Direction == ConveyorDirection.LeftToRight)
			{
				// Scrolls the belt texture in step with the item movement so the belt surface
				// appears to carry them.
				sr.material.mainTextureOffset -= new Vector2(sp / 0.6f, 0);
			}
			else
			{
				sr.material.mainTextureOffset += new Vector2(sp / 0.6f, 0);
			}

			if (mChildList.Count > 0)
			{
				foreach (var item in mChildList)
				{
					UnityGameFramework.Runtime.Entity e = GameEntry.Entity.GetEntity(item.First);

					// MoveTowards never overshoots, so items stop at targetPos instead of passing
					// it.
					if (e != null)
						e.transform.position = Vector3.MoveTowards(e.transform.position, targetPos, sp);
				}

				// Only the lead item is tested. Pre-move ends within 0.15 of targetPos and hands
				// over to the FixedUpdate delay; normal moving removes the lead once it reaches
				// targetPos.
				UnityGameFramework.Runtime.Entity lead = GameEntry.Entity.GetEntity(mChildList[0].First);
				if (Direction == ConveyorDirection.LeftToRight)
				{
				    if (preMoving)
				    {
					    if (lead.transform.position.x >= targetPos.x - 0.15f)
					    {
				       	    preMoving = false;
				       	    delay = true;
				    	}
				    }
				    else 
				    {
						if (lead.transform.position.x >= targetPos.x)
				    	{
				        	RemoveFirstRes();
				    	}
				    }
				}
				else
				{
				    if (preMoving)
				    {
					    if (lead.transform.position.x <= targetPos.x + 0.15f)
					    {
						    preMoving = false;
						    delay = true;
					    }
					}
					else
					{
						if (lead.transform.position.x <= targetPos.x)
				    	{
				        	RemoveFirstRes();
				    	}
					}
				}
			}
		}

		/// <summary>
		/// Returns 2 while VIP speed or a tap is active and items remain. A tap with an empty or
		/// missing list gives 3. Otherwise it gives 1 while moving, else 0.
		/// </summary>
		public int MakingFlag()
		{
		    if (VipSpeed > 1f) 
		    {
				return mChildList != null && mChildList.Count() > 0 ? 2 : 0;
		    }
		    else 
		    {
				if (clicked)
				{
					return mChildList != null && mChildList.Count() > 0 ? 2 : 3;
				}
				return moving ? 1 : 0;
		    }
		}

		void RemoveFirstRes()
		{
			HRGotEndPoint hg = ReferencePool.Acquire<HRGotEndPoint>();
			// The type id is read before the entry is removed, because the event carries it after
			// the entity is hidden.
			hg.ResTypeId = mChildList[0].Second;
			GameEntry.Entity.HideEntity(mChildList[0].First);
			mChildList.RemoveAt(0);
			GameEntry.Event.Fire(this, hg);
			// An empty list stops FixedUpdate from calling TextureAnimate until the next batch is
			// loaded.
			if (mChildList.Count == 0)
			{
				moving = false;
			}
		}

		bool IsInnerClicked()
		{
			SpriteRenderer sr = GetComponent<SpriteRenderer>();
			Vector3 point = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			Rect rect;
			if (Direction == ConveyorDirection.LeftToRight)
			{
				// Starts at the belt's left edge and widens rightward by the workstation width.
				// Its height is WorkStationHeight, centred on the belt sprite's lower edge.
				rect = new Rect(
					transform.position.x - sr.size.x * 0.5f,
					transform.position.y - sr.size.y * 0.5f - WorkStationHeight * 0.5f,
					sr.size.x + WorkStationWidth,
					WorkStationHeight
				);
			}
			else
			{
				// Mirrors the other case: it starts WorkStationWidth left of the belt's left edge,
				// so the workstation side is on the left.
				rect = new Rect(
					transform.position.x - sr.size.x * 0.5f - WorkStationWidth,
					transform.position.y - sr.size.y * 0.5f - WorkStationHeight * 0.5f,
					sr.size.x + WorkStationWidth,
					WorkStationHeight
				);
			}

			if (rect.Contains(point))
			{
				return true;
			}

			return false;
		}

		public void SpeedUp(bool useProperty = false)
		{
			// Stops any running timer so a new tap restarts the duration rather than running two
			// timers; clicked stays true across the switch.
			if (speedCor != null)
				StopCoroutine(speedCor);

			if (useProperty)
			{
				var speedUp = GameEntry.DataTable.GetDataTable<DRChallengeItem>().GetDataRow(p => {
					return p.Type == PropertyType.SpeedUpMaking;
				});
				// The duration is the Effect of the SpeedUpMaking challenge item, in seconds.
				speedCor = StartCoroutine(SpeedUpCo(speedUp.Effect));
			}
			else
			{
				var row = GameEntry.DataTable.GetDataTable<DRParam>().GetDataRow(p => {return p.Name == "Touch_SpeedUp";});
				// The duration is the Touch_SpeedUp parameter, parsed as whole seconds.
				speedCor = StartCoroutine(SpeedUpCo(int.Parse(row.Value)));
			}
			
			CommonEvent ce = ReferencePool.Acquire<CommonEvent>();
			ce.EventType = CommonEventType.ManualSpeedUp;
			GameEntry.Event.Fire(this, ce);
		}

		IEnumerator SpeedUpCo(int duration)
		{
			clicked = true;
			yield return new WaitForSeconds(duration);
			// Reached only if the wait completes; a stopped coroutine leaves clicked for the next
			// one to clear.
			clicked = false;
		}

		void FixedUpdate()
		{
			if (moving || preMoving)
				TextureAnimate();

			if (delay)
			{
				movingDelayCnt++;
				// Holds the belt still for 15 fixed steps after pre-move before normal moving
				// begins.
				if (movingDelayCnt >= 15)
				{
					moving = true;
					delay = false;
					movingDelayCnt = 0;
				}
			}
		}

		void Update()
		{
			if (Input.touchSupported)
			{
				if (Input.touches.Length > 0)
				{
					// On touch devices only the first touch counts, and only in its Began phase
					// when it is not over UI.
					if (!Global.IsPointerOverUIObject(Input.GetTouch(0).position) && Input.touches[0].phase == TouchPhase.Began)
					{
						if (IsInnerClicked())
						{
							SpeedUp();
						}
					}
				}
			}
			else
			{
				// Without touch, a left-button press counts when the pointer is not over an
				// EventSystem object.
				if (!EventSystem.current.IsPointerOverGameObject() && Input.GetMouseButtonDown(0))
				{
					if (IsInnerClicked())
					{
						SpeedUp();
					}
				}
			}
		}
	}
}
