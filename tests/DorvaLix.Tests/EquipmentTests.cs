using DorvaLix;
using Xunit;
using Level = DorvaLix.EquipmentItem.EquipLevelType;

namespace DorvaLix.Tests
{
    public class EquipmentTests
    {
        [Theory]
        [InlineData(Level.LEGENDARY, Level.SUPERB)]
        [InlineData(Level.ORDINARY, Level.INOPERATIVE)]
        [InlineData(Level.INOPERATIVE, Level.INOPERATIVE)]
        [InlineData(Level.WEAK, Level.ERROR)]
        public void DamageLowersOneLevelAndSkipsWeak(Level aLevel, Level aExpected)
        {
            var lItem = new EquipmentItem(1, EquipmentItem.EquipmentType.PHASERS, aLevel, Level.LEGENDARY);
            Assert.Equal(aExpected, lItem.GetLowerLevel());
        }
    }
}
