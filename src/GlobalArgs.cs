/*
 * Holds process-wide static settings for the module and frequency band that are selected and under
 * test, shared without any instance.
 */
using System.Collections.Generic;

namespace SimulatedConcentrator
{
    // 频段
    public enum BandType
    {
        BAND0 = 0,
        BAND1 = 1,
        BAND2 = 2,
        BAND3 = 3,
        /// <summary>
        /// Values 4 to 7 are not defined, and each value equals the number in its name.
        /// </summary>
        BAND8 = 8,
        BAND9 = 9,
        BAND10 = 10
    }

    /// <summary>
    /// SupportBands lists all seven BandType values.
    /// </summary>
    public class GlobalArgs
    {
        // 当前测试模块
        public static TestModule TestModule = TestModule.CCO;

        // 正在测试的测试模块
        public static TestModule CurTestModule = TestModule.CCO;

        // 单频模式下当前测试用例的频段
        public static BandType TestBand = BandType.BAND1;

        // 正在测试的频段
        public static BandType CurTestBand = BandType.BAND1;
        
        // 多频模式下当前测试用例的频段列表
        public static List<BandType> TestBandList = new List<BandType>();

        // 模块支持的频段列表
        public static BandType[] SupportBands = { BandType.BAND0, BandType.BAND1, BandType.BAND2, 
                                            BandType.BAND3, BandType.BAND8, BandType.BAND9, BandType.BAND10 };
    }
}
