using Xunit;

namespace DorvaLix.Tests
{
    public class ScanTests
    {
        /// <summary>The long-range scan (StartNewGame, each warp arrival) needs the Enterprise on the map.</summary>
        [Fact]
        public void LongRangeScanSkipsAnEnterpriseInNoQuadrant()
        {
            Game.NewEnterprise();

            Assert.Null(Record.Exception(() => Utility.Work.GalaxyMap.DoLrScan()));
        }
    }
}
