using System.Globalization;

namespace BurgerIdle
{
    /// <summary>
    /// Immutable whole number of any size for coins, scores and table values; the arithmetic is
    /// done by System.Numerics.BigInteger. It is a class, so a boxed value can be read back with
    /// "as". ToString gives plain decimal digits that the string constructor reads back, which is
    /// how values are saved. Division truncates toward zero.
    /// Both types convert implicitly into each other, so adding a System.Numerics.BigInteger has
    /// its own operator; with it, BigInteger + int would be ambiguous, and no caller writes that.
    /// </summary>
    public class BigInteger
    {
        private static readonly string[] s_Units = { string.Empty, "K", "M", "B", "T" };

        private readonly System.Numerics.BigInteger m_Value;

        public BigInteger(int value)
        {
            m_Value = value;
        }

        /// <summary>
        /// Reads decimal digits with an optional sign, e.g. "-1234" or "1000000000000000000000".
        /// </summary>
        public BigInteger(string value)
        {
            m_Value = System.Numerics.BigInteger.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        private BigInteger(System.Numerics.BigInteger value)
        {
            m_Value = value;
        }

        public static implicit operator BigInteger(int value) => new BigInteger(value);

        public static implicit operator BigInteger(long value) => new BigInteger((System.Numerics.BigInteger)value);

        public static implicit operator BigInteger(System.Numerics.BigInteger value) => new BigInteger(value);

        public static implicit operator System.Numerics.BigInteger(BigInteger value) => value.m_Value;

        public static BigInteger operator +(BigInteger a, BigInteger b) => new BigInteger(a.m_Value + b.m_Value);

        public static BigInteger operator +(BigInteger a, System.Numerics.BigInteger b) => new BigInteger(a.m_Value + b);

        public static BigInteger operator -(BigInteger a, BigInteger b) => new BigInteger(a.m_Value - b.m_Value);

        public static BigInteger operator *(BigInteger a, BigInteger b) => new BigInteger(a.m_Value * b.m_Value);

        public static BigInteger operator /(BigInteger a, BigInteger b) => new BigInteger(a.m_Value / b.m_Value);

        public static bool operator <(BigInteger a, BigInteger b) => a.m_Value < b.m_Value;

        public static bool operator >(BigInteger a, BigInteger b) => a.m_Value > b.m_Value;

        public static bool operator <=(BigInteger a, BigInteger b) => a.m_Value <= b.m_Value;

        public static bool operator >=(BigInteger a, BigInteger b) => a.m_Value >= b.m_Value;

        public static bool operator ==(BigInteger a, BigInteger b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            {
                return false;
            }

            return a.m_Value == b.m_Value;
        }

        public static bool operator !=(BigInteger a, BigInteger b) => !(a == b);

        public override bool Equals(object obj) => obj is BigInteger other && m_Value == other.m_Value;

        public override int GetHashCode() => m_Value.GetHashCode();

        public override string ToString() => m_Value.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Number of decimal digits, without the sign; 0 has one digit.
        /// </summary>
        public int Length() => System.Numerics.BigInteger.Abs(m_Value).ToString(CultureInfo.InvariantCulture).Length;

        /// <summary>
        /// Throws OverflowException when the value does not fit in an int.
        /// </summary>
        public int ToInt() => (int)m_Value;

        /// <summary>
        /// This value divided by divisor as a float, for progress bars where it is below the
        /// divisor: 25 over 100 gives 0.25. A divisor of 0 gives 0. Values too large for a double
        /// are scaled down together first.
        /// </summary>
        public float DivideFloatLessOne(BigInteger divisor)
        {
            System.Numerics.BigInteger a = m_Value, b = divisor.m_Value;
            if (b.IsZero)
            {
                return 0f;
            }

            int excess = divisor.Length() - 300;
            if (excess > 0)
            {
                System.Numerics.BigInteger scale = System.Numerics.BigInteger.Pow(10, excess);
                a /= scale;
                b /= scale;
            }

            return (float)((double)a / (double)b);
        }

        /// <summary>
        /// Short form for labels: below 1000 the plain number; above it at most two decimals
        /// (cut, not rounded, trailing zeros dropped) and a unit per factor of 1000: K, M, B, T,
        /// then aa, ab ... az, ba ... zz. Examples: 999 "999", 1000 "1K", 1234 "1.23K",
        /// 1500000 "1.5M", 10^15 "1aa", -2500 "-2.5K".
        /// </summary>
        public string CustomString()
        {
            System.Numerics.BigInteger abs = System.Numerics.BigInteger.Abs(m_Value);
            if (abs < 1000)
            {
                return ToString();
            }

            int group = (Length() - 1) / 3;
            System.Numerics.BigInteger scale = System.Numerics.BigInteger.Pow(1000, group);
            System.Numerics.BigInteger whole = abs / scale;
            int cents = (int)(abs % scale * 100 / scale);
            string text = whole.ToString(CultureInfo.InvariantCulture);
            if (cents != 0)
            {
                text += "." + (cents % 10 == 0 ? (cents / 10).ToString(CultureInfo.InvariantCulture) : cents.ToString("00", CultureInfo.InvariantCulture));
            }

            string unit;
            if (group < s_Units.Length)
            {
                unit = s_Units[group];
            }
            else
            {
                // Two letters at least, counted in base 26 from "aa".
                unit = string.Empty;
                for (int n = group - s_Units.Length; unit.Length < 2 || n > 0; n /= 26)
                {
                    unit = (char)('a' + n % 26) + unit;
                }
            }

            return (m_Value.Sign < 0 ? "-" : string.Empty) + text + unit;
        }
    }
}
