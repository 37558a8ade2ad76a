/*
 * Generic value-type pair. As a struct it is copied on assignment, so setting First on a copy
 * leaves the original unchanged.
 */
namespace BurgerIdle
{
    public struct Pair<T1, T2>
    {
        public Pair(T1 f, T2 s)
        {
            First = f;
            Second = s;
        }

        public T1 First { get; set; }
        public T2 Second { get; set; }
    }
}
