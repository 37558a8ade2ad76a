/*
 * Holds an achievement's id, level and a count kept as text in val; Count parses val into a
 * BigInteger and AddCount writes the sum back as a string.
 */
namespace BurgerIdle
{
    public class Achievement {
        public int id;
        public int level;
        public string val;

        public Achievement() { }

        public Achievement(int id,string val,int level = 0)
        {
            this.id = id;
            this.val = val;
            this.level = level;
        }
        public BigInteger Count()
        {
            return new BigInteger(val);
        }
        public void AddCount(BigInteger count)
        {
            val = (Count() + count).ToString();
        }
    }
}
