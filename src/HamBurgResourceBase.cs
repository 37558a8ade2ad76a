/*
 * Shows one burger ingredient as a sprite entity, using the HamburgResourceDataBase passed in as
 * userData. OnShow stores that data, clears the scale flags and asks ItemResourceHelper for the
 * sprite matching the type id. When the data marks a plate as parent, it also fires
 * PlateChildShownArgs with the parent id. When the sprite arrives, the callback tells the owning
 * conveyor through ChildResLoaded, and LineConveyor counts these calls before it starts moving.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;
using UnityGameFramework.Runtime;
using GameFramework.Event;
using GameFramework;

namespace BurgerIdle
{
	public class HamBurgResourceBase : Entity
	{
		private float scale;
		private bool playScale;
		private bool scaled;
		private bool bHidden;
		HamburgResourceDataBase m_Data;

		public HamBurgResourceBase()
		{
		}

		/// <summary>
		/// Called from OnShow, so every show starts with these flags cleared, even when the same
		/// instance is shown again.
		/// </summary>
		public void InternalReset()
		{
			playScale = false;
			scaled = false;
			bHidden = false;
		}

		public int ResourceTypeId
		{
			// Reads the data stored in OnShow, so it is only meaningful after the entity has been
			// shown.
			get { return m_Data.TypeId; }
		}

		protected virtual void LoadTexture(int resTypeId)
		{
			SpriteRenderer sr = GetComponent<SpriteRenderer>();
			// The callback can run after this method returns. It sets the sprite, then reports to
			// the conveyor only when the data names one.
			ItemResourceHelper.SharedInstance().LoadResource(resTypeId, (sp) =>
			{
				sr.sprite = sp;

                if (m_Data.Conveyor != null) {
                    m_Data.Conveyor.ChildResLoaded();
                }
			});
		}

		protected override void OnShow(object userData)
		{
			base.OnShow(userData);
			// m_Data must be assigned before LoadTexture, because the load callback reads
			// m_Data.Conveyor.
			m_Data = userData as HamburgResourceDataBase;
			InternalReset();

			HamburgResourceDataBase resData = (HamburgResourceDataBase)userData;
			LoadTexture(resData.TypeId);

			if (resData.ParentIsPlate)
			{
				PlateChildShownArgs args = ReferencePool.Acquire<PlateChildShownArgs>();
				args.ParentId = resData.ParentEntityId;
				GameEntry.Event.Fire(this, args);
				// Runs before the fixed 1.1 scale below, so the shown scale is the same whether or
				// not the parent is a plate.
				PlayScale();
			}

			transform.localScale = new Vector3(1.1f, 1.1f, 1f);
		}

		protected override void OnInit(object userData)
		{
			base.OnInit(userData);
		}

		protected override void OnHide(object userData)
		{
			base.OnHide(userData);
		}

		public void PlayScale()
		{
			// Once scaled is set, later calls do nothing until InternalReset clears it on the next
			// show.
			if (playScale || scaled)
				return;
			scaled = true;
			playScale = true;
		}

		protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
		{
		}

		void FixedUpdate()
		{
			if (bHidden)
				return;

			if (playScale)
			{
				
			}
		}

		public void OnConveyorStateChanged(object sender, GameEventArgs args)
		{
		}

		protected override void OnAttachTo(EntityLogic parentEntity, Transform parentTransform, object userData)
		{
			base.OnAttachTo(parentEntity, parentTransform, userData);
		}
	}
}
