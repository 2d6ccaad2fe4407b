using DorvaLix;
using Xunit;

namespace DorvaLix.Tests
{
    public class TurnListTests
    {
        [Fact]
        public void StepsAreDispatchedInOrderAndRecorded()
        {
            var lList = new WaitStateWithArgList(
                new WaitStateWithArg(Utility.WaitState.HMOVE_SHIP, "board", "from"),
                null,
                new WaitStateWithArg(Utility.WaitState.CHECK_VICTORY));

            Assert.Equal(2, lList.GetCount());
            WaitStateWithArg lFirst = lList.MoveFirstItemToCompleted();
            Assert.Equal(Utility.WaitState.HMOVE_SHIP, lFirst.CurrentState);
            Assert.Equal("from", lFirst.OtherArg2);
            Assert.Equal(Utility.WaitState.CHECK_VICTORY, lList.GetFirstItem().CurrentState);

            lList.Clear();
            Assert.Null(lList.MoveFirstItemToCompleted());
            Assert.Single(lList.CompletedItems);
        }
    }
}
