using System;
using System.Runtime.InteropServices;

namespace PMSExtensions.CppLibrary
{
    public static class FloatConst
    {
        /// <summary>
        /// 不精确的 Precision Exception 异常
        /// <para>Inexact (Precision) - C++文档译为精度位: 精度位异常.如指定此异常的掩码 则会屏蔽所有精度错误.</para>
        /// <para>浮点运算的当前精度大于抛出浮点异常时刻的情况发生: 即当对一个浮点运算的结果四舍五入时</para>
        /// </summary>
        public static uint SwInexact = 0x0000_01;

        /// <summary>
        /// Underflow下溢 舍入结果不为零,且或者不在浮点数允许范围内(绝对值小于FLT_MIN) 或者在STAT_FP_IEEE模式下为非规范化浮点数
        /// </summary>
        public static uint SwUnderflow = 0x0000_02;

        /// <summary>
        /// 浮点数溢出 计算结果绝对值大于最大浮点数
        /// </summary>
        public static uint SwOverflow = 0x0000_04;

        /// <summary>
        /// 0除0 或 除无穷数 或者除权值小于指定占位数(_SW_DENORMAL) 产生浮点0除0 异常
        /// </summary>
        public static uint SwZerodivide = 0x0000_08;

        /// <summary>
        /// 无效操作 当无法解决给定的输入时 浮点初始化 返回整数内建形式
        /// </summary>
        public static uint SwInvalid = 0x0000_10;

        /// <summary>
        /// Denormal 非规范化数 
        /// </summary>
        public static uint SwDenormal = 0x0008_0000;

        /// <summary>
        /// 有二义性的 信号 浮点数超出范围或者无法预测
        /// </summary>
        public static uint EmAmbiguious = 0x8000_0000;

        /// <summary>
        /// 有二义性的 信号 浮点数超出范围或者无法预测 与<seealso cref="EmAmbiguious"/>效果完全一致
        /// </summary>
        public static uint EmAmbiguous = 0x8000_0000;

        /// <summary>
        /// 中断标记
        /// </summary>
        public static uint McwEm = 0x0008_001f;

        // control mask values:

        public static uint EmInexact = 0x0000_0001; /* inexact (precision) */
        public static uint EmUnderflow = 0x0000_0002; /* underflow */
        public static uint EmOverflow = 0x0000_0004; /* overflow */
        public static uint EmZerodivide = 0x0000_0008; /* zero divide */
        public static uint EmInvalid = 0x0000_0010; /* invalid */
        public static uint EmDenormal = 0x0008_0000;

        public static uint McwRc = 0x0000_0300; /* rounding control */
        public static uint RcNear = 0x0000_0000; /* near */
        public static uint RcDown = 0x0000_0100; /* down */
        public static uint RcUp = 0x0000_0200; /* up */
        public static uint RcChop = 0x0000_0300; /* chop */

        public static uint McwPc = 0x0003_0000; /* precision control */
        public static uint Pc64 = 0x0000_0000; /* 64 bits */
        public static uint Pc53 = 0x0001_0000; /* 53 bits */
        public static uint Pc24 = 0x0002_0000; /* 24 bits*/

        public static uint McwIc = 0x0004_0000; /* infinity control */
        public static uint IcAffine = 0x0004_0000;
        public static uint IcProjective = 0x0000_0000;

        public static uint McwDn = 0x0300_0000; /* denormal control:DP,Denormal,数量的下溢控制*/
        public static uint DnSave = 0x0000_0000;
        public static uint DnFlush = 0x0100_0000;
        public static uint DnFlushOperandsSaveResults = 0x0200_0000;
        public static uint DnSaveOperandsFlushResults = 0x0300_0000;
    }

    /// <summary>
    /// 封装 msvcrt 中的浮点处理相关方法:
    /// 
    /// _controlfp
    /// _fpreset
    /// </summary>
    public static class FloatingPointPackage
    {
        /// <summary>
        /// 用于改变浮点数控制参数
        /// </summary>
        /// <param name="newValue">新的控制字值</param>
        /// <param name="mask">要修改的控制位掩码</param>
        /// <returns>修改后的控制字</returns>
        public static uint ControlFp(uint newValue, uint mask)
        {
            return MsvcrMethods._controlfp(newValue, mask);
        }

        /// <summary>
        /// 重置Fpu 将其恢复为启动时的默认值
        /// </summary>
        public static void FpReset()
        {
            MsvcrMethods._fpreset();
        }
    }

    /// <summary>
    /// 对应C库中的方法, 添加浮点数控制及状态处理的基本方法
    /// </summary>
    public class MsvcrMethods
    {
        [DllImport("msvcrt.dll", EntryPoint = "_controlfp", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint _controlfp(uint newValue, uint mask);

        [DllImport("msvcrt.dll", EntryPoint = "_clearfp", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint _clearfp();

        [DllImport("msvcrt.dll", EntryPoint = "_fpreset", CallingConvention = CallingConvention.Cdecl)]
        public static extern void _fpreset();
    }
}
