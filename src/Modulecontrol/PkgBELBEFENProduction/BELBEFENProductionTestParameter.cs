/*
 * Holds the inclusive limits against which the production test checks start time, board
 * temperature and supply voltage.
 */
namespace ModuleControl.PkgBELBEFENProduction
{
    class BELBEFENProductionTestParameter
    {
        /// <summary>
        /// Compared with the boot time truncated to whole seconds.
        /// </summary>
        internal static readonly int minStartTime = 5;
        internal static readonly int maxStartTime = 7;

        internal static readonly int minBoardTemp = 1800;
        internal static readonly int maxBoardTemp = 3500;

        internal static readonly int minSupplyVoltage = 23000;
        internal static readonly int maxSupplyVoltage = 25000;
    }
}
