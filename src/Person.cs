/*
 * Base entity for a customer. It holds how many burgers the customer wants and has got, and offers
 * virtual hooks for subclasses; here they never report enough, a boss or a challenge task.
 */
using UnityEngine;
using GameFramework;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
	public class Person : Entity
	{
		public Person()
		{
		}

		protected int gotBurgerCount
		{
			get;
			set;
		}

		public int WantBurgerCount
		{
			get;
			set;
		}

		public virtual void GotAnBurger(DRBurger burger, bool isGolden)
		{
		}

		public virtual bool GotEnough()
		{
			return false;
		}

		public virtual int GotBurgerCount()
		{
			return gotBurgerCount;
		}

		public virtual bool IsBoss()
		{
			return false;
		}

		public virtual DRChallengeTask GetChallengeTask()
		{
			return null;
		}
	}
}
