/*
 * Checks a BigInteger type that is built from strings or ints, does arithmetic beyond the long
 * range, compares with ints and null, converts back to int, and formats itself shortened by
 * thousands.
 */
using System;
using Xunit;

namespace BurgerIdle.Tests
{
    public class BigIntegerTests
    {
        [Fact]
        public void ArithmeticGoesPastTheLongRangeAndDivisionCutsTowardZero()
        {
            BigInteger max = new BigInteger(long.MaxValue.ToString());

            // long.MaxValue is 9223372036854775807, so adding 1 must carry into a 19-digit value
            // no long can hold.
            Assert.Equal("9223372036854775808", (max + new BigInteger(1)).ToString());
            Assert.Equal("85070591730234615847396907784232501249", (max * max).ToString());
            Assert.Equal(max, max * max / max);
            Assert.Equal(new BigInteger(-3), new BigInteger(5) - new BigInteger(8));
            // -7 / 2 is -3.5; cutting toward zero gives -3, not -4.
            Assert.Equal(new BigInteger(-3), new BigInteger(-7) / new BigInteger(2));
            Assert.Equal(max, new BigInteger(max.ToString()));
            // Length counts decimal digits: 19 for long.MaxValue, and 1 for zero.
            Assert.Equal(19, max.Length());
            Assert.Equal(1, new BigInteger(0).Length());
            Assert.Equal(-123, new BigInteger("-123").ToInt());
            Assert.Throws<OverflowException>(() => max.ToInt());
        }

        [Fact]
        public void ComparesByValueAndNullOnlyEqualsNull()
        {
            BigInteger big = new BigInteger("100000000000000000000");
            // Comparisons below go through the type's operators, so they must accept a null
            // operand.
            BigInteger none = null;

            Assert.True(big > 5 && 5 < big && big >= big && big <= big);
            Assert.False(big < 5 || big <= 5);
            Assert.True(new BigInteger("20") == 20);
            Assert.True(new BigInteger(20) != 21);
            Assert.False(big == null);
            Assert.True(none == null);
        }

        [Fact]
        public void DivideFloatLessOneGivesTheRatioAndZeroForNoDivisor()
        {
            Assert.Equal(0.25f, new BigInteger(25).DivideFloatLessOne(100));
            Assert.Equal(0f, new BigInteger(25).DivideFloatLessOne(0));
            // Past a double's range both sides are scaled down first.
            Assert.Equal(0.5f, new BigInteger("5" + new string('0', 399)).DivideFloatLessOne(new BigInteger("1" + new string('0', 400))));
        }

        [Theory]
        [InlineData("999", "999")]
        [InlineData("1000", "1K")]
        [InlineData("1234", "1.23K")]
        [InlineData("1999", "1.99K")]
        [InlineData("1500000", "1.5M")]
        [InlineData("-2500", "-2.5K")]
        [InlineData("1000000000000000", "1aa")]
        [InlineData("12340000000000000000", "12.34ab")]
        [InlineData("1000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000", "1ba")]
        public void CustomStringShortensByThousands(string value, string shown)
        {
            // Past "K" and "M", the suffixes run "aa" for 1e15, "ab" for 1e18, and so on up to
            // "az" for 1e90, then "ba" for 1e93; decimals are cut to two places, not rounded, so
            // 1999 shows "1.99K".
            Assert.Equal(shown, new BigInteger(value).CustomString());
        }
    }
}
