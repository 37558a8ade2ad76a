/*
 * Mutable pair of two untyped references. Callers cast First and Second back, and value types
 * stored in it are boxed.
 */
namespace BurgerIdle
{
    public class ObjectPair
    {
        public ObjectPair(object first, object second)
        {
            First = first;
            Second = second;
        }

        public object First { get; set; }
        public object Second { get; set; }
    }
}
