/*
 * Tolerance-based comparisons for float and double, exposed as extension methods. Two values whose
 * difference is under the type's epsilon constant count as equal. Each strict test is the negation
 * of the matching non-strict test with its sides swapped: LessThan is the negation of MoreEqual,
 * and MoreThan is the negation of LessEqual.
 */
namespace Module
{
  using System;

  [Export]
  public static class Almost
  {
    // 单精度浮点可表达范围
    public const float FLT_EPSILON = 1.192092896e-07F;

    // 双精度浮点可表达范围
    public const double DBL_EPSILON = 2.2204460492503131e-016;

    // 检查浮点数等于 
    public static bool Equal(this float left, float right)
    {
      // The tolerance is absolute, not scaled by the operands, so it is the same for values near 0
      // and for very large ones.
      return Math.Abs(left - right) < FLT_EPSILON;
    }
    public static bool Equal(this double left, double right)
    {
      return Math.Abs(left - right) < DBL_EPSILON;
    }

    // 检查浮点数不等于 
    public static bool NotEqual(this float left, float right)
    {
      return Math.Abs(left - right) >= FLT_EPSILON;
    }
    public static bool NotEqual(this double left, double right)
    {
      return Math.Abs(left - right) >= DBL_EPSILON;
    }

    // 检查浮点数是否小于 
    public static bool LessThan(this float left, float right)
    {
      // True only when right exceeds left by at least epsilon: 0F.LessThan(1e-8F) is false because
      // 1e-8 is below FLT_EPSILON.
      return right - left >= FLT_EPSILON;
    }
    public static bool LessThan(this double left, double right)
    {
      return right - left >= DBL_EPSILON;
    }

    // 检查浮点数是否小于等于 
    public static bool LessEqual(this float left, float right)
    {
      // Also holds when left exceeds right by less than epsilon, so 1e-8F.LessEqual(0F) is true.
      return left - right < FLT_EPSILON;
    }
    public static bool LessEqual(this double left, double right)
    {
      return left - right < DBL_EPSILON;
    }

    // 检查浮点数是否大于 
    public static bool MoreThan(this float left, float right)
    {
      return left - right >= FLT_EPSILON;
    }
    public static bool MoreThan(this double left, double right)
    {
      return left - right >= DBL_EPSILON;
    }

    // 检查浮点数是否大于等于 
    public static bool MoreEqual(this float left, float right)
    {
      return right - left < FLT_EPSILON;
    }
    public static bool MoreEqual(this double left, double right)
    {
      return right - left < DBL_EPSILON;
    }
  }
}
