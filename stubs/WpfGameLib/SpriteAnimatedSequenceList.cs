// Replaces the maker's missing WpfGameLib library: SpriteAnimatedSequenceList and SpriteAnimatedProperty, written from their callers.
using System;
using System.Collections.Generic;
using System.Windows;

namespace WpfGameLib
{
    /// <summary>
    /// One item of a SpriteAnimatedSequenceList: the sprite and its state.
    /// </summary>
    public class SpriteAnimatedProperty
    {
        public enum AnimStates { EXECUTING, COMPLETED }

        internal SpriteAnimatedSequenceImage mSprite;
        internal AnimStates mState;
    }

    /// <summary>
    /// Sprites whose double animations run together; when the last one ends, the handler gets its argument once.
    /// </summary>
    public class SpriteAnimatedSequenceList
    {
        private readonly Action<object> mHandler;
        private readonly object mHandlerArg;
        private readonly List<SpriteAnimatedProperty> mItems = new List<SpriteAnimatedProperty>();

        public SpriteAnimatedSequenceList(Action<object> aHandler, object aHandlerArg)
        {
            mHandler = aHandler;
            mHandlerArg = aHandlerArg;
        }

        /// <summary>
        /// Adds a placed sprite with its queued animations; only EXECUTING items are started and awaited.
        /// </summary>
        public void AddToItems(SpriteAnimatedSequenceImage aSprite, SpriteAnimatedProperty.AnimStates aState = SpriteAnimatedProperty.AnimStates.EXECUTING)
        {
            mItems.Add(new SpriteAnimatedProperty { mSprite = aSprite, mState = aState });
        }

        /// <summary>
        /// Starts every EXECUTING item's double animations on its element in aCanvas (found by TaggedName).
        /// </summary>
        public void BeginDoubleAnimations(RectCanvas aCanvas)
        {
            List<SpriteAnimatedProperty> lRunning = mItems.FindAll(aItem => aItem.mState == SpriteAnimatedProperty.AnimStates.EXECUTING);
            if (lRunning.Count == 0)
            {
                SpriteAnimatedSequenceImage.HandBack(mHandler, mHandlerArg);
                return;
            }
            int lLeft = lRunning.Count;
            foreach (SpriteAnimatedProperty lItem in lRunning)
            {
                lItem.mSprite.SetEnding(aUnused =>
                {
                    lItem.mState = SpriteAnimatedProperty.AnimStates.COMPLETED;
                    if (--lLeft == 0)
                        mHandler(mHandlerArg);
                }, null);
                lItem.mSprite.BeginDoubleAnimation(aCanvas.Find<FrameworkElement>(lItem.mSprite.TaggedName, false));
            }
        }
    }
}
