/*
 * Item category paired with a generation weight. Both are public fields, assigned by whoever
 * builds the list.
 */
namespace BurgerIdle
{
    public class ResourceClass
    {
        public enum ClassType {
            HamburgTop,
            Main,
            Auxiliary,
            Flavour,
            Cover
        }

        public ClassType Type;
        public int GenerateWeight;
    }
}
