/*
 * Base for conveyors. It holds a Direction, a Speed and a protected VipSpeed factor that starts at
 * 1. An ad burger sets it to 5, a null VipShown sets it to 8 and a VIP customer sets it to that
 * customer's VipSpeed. AdvBurgerEnd or VipLeave resets it to 1.
 */
using UnityEngine;

namespace BurgerIdle
{
    public class ConveyorBase : MonoBehaviour
    {

        protected float VipSpeed;
        public virtual ConveyorDirection Direction { get; set; }
        public float Speed { get; set; }

        protected virtual void Start()
        {
            VipSpeed = 1;
        }

        public void StartAdvBurger()
        {
            VipSpeed = 5f;
        }

        public void AdvBurgerEnd()
        {
            VipSpeed = 1f;
        }
        public virtual void VipShown(DRCustomer customer)
        {
            if (customer == null)
            {
                VipSpeed = 8f;
            }
            else if (customer.IsVip)
            {
                VipSpeed = customer.VipSpeed;
            }
        }
        public virtual void VipLeave()
        {
            VipSpeed = 1;
        }
        void Update()
        {

        }
    }
}
