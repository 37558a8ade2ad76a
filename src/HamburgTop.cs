/*
 * Top-bun ingredient entity; all its show behaviour comes from HamBurgResourceBase.
 */
using UnityEngine;
using GameFramework;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
	public class HamburgTop : HamBurgResourceBase
	{
		public HamburgTop()
		{
		}

		protected override void OnShow(object userData)
		{
			base.OnShow(userData);
		}
	}
}
