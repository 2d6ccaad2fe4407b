using System.Collections.Generic;
using System.Linq;
using Xunit;
using State = DorvaLix.Utility.WaitState;

namespace DorvaLix.Tests
{
    public class TurnListTests
    {
        /// <summary>
        /// Runs a list as MainWindow.HandleWaitState and WaitPopper do: while a step is pending,
        /// move it to CompletedItems and run it.
        /// </summary>
        [Fact]
        public void StepsRunInOrderAndAClearedListEndsTheTurn()
        {
            var lList = new WaitStateWithArgList(
                new WaitStateWithArg(State.HMOVE_SHIP, "board", "path"),
                null,
                new WaitStateWithArg(State.HTELEPORT_SHIP, "board"),
                new WaitStateWithArg(State.KLINGONS_SETUP),
                new WaitStateWithArg(State.CHECK_VICTORY));
            Assert.Equal(4, lList.GetCount());

            var lRan = new List<State>();
            while (lList.GetCount() >= 1)
            {
                WaitStateWithArg lStep = lList.MoveFirstItemToCompleted();
                lRan.Add(lStep.CurrentState);
                if (lStep.CurrentState == State.HMOVE_SHIP)
                {
                    Assert.Equal("path", lStep.OtherArg2);
                    // A step hands a value to the next one, as DoDetonateWeapons does.
                    lList.GetFirstItem().OtherArg2 = "targets";
                }
                else if (lStep.CurrentState == State.HTELEPORT_SHIP)
                {
                    Assert.Equal("targets", lStep.OtherArg2);
                }
                else if (lStep.CurrentState == State.KLINGONS_SETUP)
                {
                    lList.Clear();
                }
            }

            Assert.Equal(new[] { State.HMOVE_SHIP, State.HTELEPORT_SHIP, State.KLINGONS_SETUP }, lRan);
            Assert.Equal(lRan, lList.CompletedItems.Select(x => x.CurrentState));
            Assert.Null(lList.GetFirstItem());
            Assert.Null(lList.MoveFirstItemToCompleted());
            Assert.Equal(3, lList.CompletedItems.Count);
        }
    }
}
