using System.Collections.Generic;

namespace DorvaLix
{
    /// <summary>
    /// The turn machine's queue: the steps still to run, first one next, and the steps already
    /// dispatched. Null items passed to the constructor are skipped.
    /// </summary>
    public class WaitStateWithArgList
    {
        private readonly List<WaitStateWithArg> mPending = new List<WaitStateWithArg>();

        public List<WaitStateWithArg> CompletedItems { get; } = new List<WaitStateWithArg>();

        public WaitStateWithArgList(params WaitStateWithArg[] aItems)
        {
            foreach (WaitStateWithArg lItem in aItems)
            {
                if (lItem != null)
                {
                    mPending.Add(lItem);
                }
            }
        }

        public int GetCount()
        {
            return mPending.Count;
        }

        public WaitStateWithArg GetFirstItem()
        {
            return mPending.Count > 0 ? mPending[0] : null;
        }

        /// <summary>
        /// Moves the next step to CompletedItems and returns it, or null when none is left.
        /// </summary>
        public WaitStateWithArg MoveFirstItemToCompleted()
        {
            WaitStateWithArg lFirst = GetFirstItem();
            if (lFirst != null)
            {
                mPending.RemoveAt(0);
                CompletedItems.Add(lFirst);
            }
            return lFirst;
        }

        /// <summary>
        /// Drops the steps still to run, which ends the sequence.
        /// </summary>
        public void Clear()
        {
            mPending.Clear();
        }
    }
}
