// Replaces the maker's missing WpfGameLib library: SpriteAnimatedSequenceImage, written from its callers.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace WpfGameLib
{
    /// <summary>
    /// A sprite template: a still image, a sprite sheet or a wrapped shape. Each AddAnimationToCanvas
    /// of an image sprite places a new Image; a shape sprite places its shape. The sprite queues double
    /// animations, and an ending set by SetEnding is handed back once, when the next finite animation
    /// group ends or at once (asynchronously) when nothing can start.
    /// </summary>
    public class SpriteAnimatedSequenceImage
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private static readonly DependencyProperty LoopClocksProperty = DependencyProperty.RegisterAttached(
            "LoopClocks", typeof(List<AnimationClock>), typeof(SpriteAnimatedSequenceImage));
        private static int mTagCounter;

        private readonly string mName;
        private readonly BitmapImage mImage;
        private readonly Shape mShape;
        private readonly ObjectAnimationUsingKeyFrames mKeyFrames;
        private List<KeyValuePair<DependencyProperty, AnimationTimeline>> mQueued = new List<KeyValuePair<DependencyProperty, AnimationTimeline>>();
        private string mTaggedName;
        private Action<object> mEndHandler;
        private object mEndArg;

        public SpriteAnimatedSequenceImage(string aImagePath, string aName)
        {
            mName = aName;
            mImage = LoadBitmap(aImagePath);
        }

        /// <summary>
        /// A sprite sheet of aRows x aColumns frames, taken row by row, one pass per aDuration.
        /// aRepeatCount below 0 loops forever, otherwise it is the number of passes (0 plays once).
        /// aDefaultImagePath is shown while no key frames run and sets the displayed size.
        /// </summary>
        public SpriteAnimatedSequenceImage(string aSheetPath, string aDefaultImagePath, string aName, int aRows, int aColumns,
                                           TimeSpan aDuration, int aFrameSize, int aRepeatCount, bool aAutoReverse)
            : this(aDefaultImagePath, aName)
        {
            BitmapImage lSheet = LoadBitmap(aSheetPath);
            int lWidth = lSheet.PixelWidth / aColumns, lHeight = lSheet.PixelHeight / aRows, lCount = aRows * aColumns;
            if (lWidth != aFrameSize || lHeight != aFrameSize)
                logger.Debug(aSheetPath + ": frames are " + lWidth + "x" + lHeight + ", not " + aFrameSize);
            mKeyFrames = new ObjectAnimationUsingKeyFrames
            {
                Duration = aDuration, RepeatBehavior = ToRepeat(aRepeatCount), AutoReverse = aAutoReverse, FillBehavior = FillBehavior.Stop
            };
            for (int i = 0; i < lCount; i++)
            {
                var lFrame = new CroppedBitmap(lSheet, new Int32Rect(i % aColumns * lWidth, i / aColumns * lHeight, lWidth, lHeight));
                lFrame.Freeze();
                mKeyFrames.KeyFrames.Add(new DiscreteObjectKeyFrame(lFrame, KeyTime.FromTimeSpan(TimeSpan.FromTicks(aDuration.Ticks * i / lCount))));
            }
            mKeyFrames.Freeze();
        }

        public SpriteAnimatedSequenceImage(Shape aShape)
        {
            mShape = aShape;
            mName = aShape.Name;
        }

        public string Name => mName;

        /// <summary>
        /// The name of the element this sprite placed last; Name before any placement.
        /// </summary>
        public string TaggedName => mTaggedName ?? mName;

        /// <summary>
        /// Places the element at (aX, aY) with the z-index when given, named aName + "_" + a tag.
        /// </summary>
        public bool AddAnimationToCanvas(RectCanvas aCanvas, string aName, double aX, double aY, int? aZIndex, out string aErrMsg)
        {
            try
            {
                FrameworkElement lElem = mShape ?? (FrameworkElement)new Image { Source = mImage, Width = mImage.PixelWidth, Height = mImage.PixelHeight };
                lElem.Name = aName + "_" + (++mTagCounter);
                Canvas.SetLeft(lElem, aX);
                Canvas.SetTop(lElem, aY);
                if (aZIndex.HasValue)
                    Panel.SetZIndex(lElem, aZIndex.Value);
                if (!aCanvas.Children.Contains(lElem))
                    aCanvas.Children.Add(lElem);
                mTaggedName = lElem.Name;
                aErrMsg = null;
                return true;
            }
            catch (Exception lEx)
            {
                aErrMsg = "AddAnimationToCanvas(" + aName + "): " + lEx.Message;
                logger.Error(lEx, aErrMsg);
                return false;
            }
        }

        /// <summary>
        /// Queues a DoubleAnimation for the next BeginDoubleAnimation. aRepeatCount as in the sheet constructor.
        /// </summary>
        public void AddDoubleAnimation(double aFrom, double aTo, TimeSpan aDuration, bool aAutoReverse, int aRepeatCount,
                                       DependencyProperty aProperty, FillBehavior aFillBehavior)
        {
            var lAnim = new DoubleAnimation(aFrom, aTo, aDuration)
            {
                AutoReverse = aAutoReverse, RepeatBehavior = ToRepeat(aRepeatCount), FillBehavior = aFillBehavior
            };
            mQueued.Add(new KeyValuePair<DependencyProperty, AnimationTimeline>(aProperty, lAnim));
        }

        /// <summary>
        /// Starts the queued double animations together on aTarget and empties the queue.
        /// </summary>
        public void BeginDoubleAnimation(UIElement aTarget)
        {
            List<KeyValuePair<DependencyProperty, AnimationTimeline>> lQueued = mQueued;
            mQueued = new List<KeyValuePair<DependencyProperty, AnimationTimeline>>();
            Start(aTarget, lQueued);
        }

        /// <summary>
        /// Runs the sheet's frames on aTarget's Source, replacing whatever animates it now.
        /// </summary>
        public void BeginKeyFrameAnimation(Image aTarget)
        {
            var lAnims = new List<KeyValuePair<DependencyProperty, AnimationTimeline>>();
            if (mKeyFrames != null)
                lAnims.Add(new KeyValuePair<DependencyProperty, AnimationTimeline>(Image.SourceProperty, mKeyFrames));
            Start(aTarget, lAnims);
        }

        /// <summary>
        /// Arms the one-time hand-back aHandler(aHandlerArg) for the next finite animation group.
        /// </summary>
        public void SetEnding(Action<object> aHandler, object aHandlerArg)
        {
            mEndHandler = aHandler;
            mEndArg = aHandlerArg;
        }

        /// <summary>
        /// Hands aHandlerArg to aHandler once pending layout and drawing on aCanvas are done.
        /// </summary>
        public static void AllowDrawComplete(RectCanvas aCanvas, object aHandlerArg, Action<object> aHandler)
        {
            (aCanvas?.Dispatcher ?? Dispatcher.CurrentDispatcher).BeginInvoke(DispatcherPriority.ContextIdle,
                new Action(() => WglUtility.Arg1ExceptionLogging(aHandler, aHandlerArg, "AllowDrawComplete", "hand-back")));
        }

        /// <summary>
        /// Calls aHandler(aHandlerArg) later on this (UI) thread, outside any animation event.
        /// </summary>
        internal static void HandBack(Action<object> aHandler, object aHandlerArg)
        {
            if (aHandler == null)
                return;
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action(() => WglUtility.Arg1ExceptionLogging(aHandler, aHandlerArg, "SpriteAnimatedSequenceImage", "animation hand-back")));
        }

        /// <summary>
        /// Stops the endless animations started on aElement, so a removed element stops ticking.
        /// </summary>
        internal static void StopLoops(UIElement aElement)
        {
            if (aElement.GetValue(LoopClocksProperty) is List<AnimationClock> lClocks)
            {
                lClocks.ForEach(aClock => aClock.Controller.Remove());
                aElement.ClearValue(LoopClocksProperty);
            }
        }

        /// <summary>
        /// Relative paths are WPF resources of the application; pack URIs pass through. Loads at once.
        /// </summary>
        internal static BitmapImage LoadBitmap(string aPath)
        {
            var lBitmap = new BitmapImage();
            lBitmap.BeginInit();
            lBitmap.UriSource = new Uri(aPath.StartsWith("pack:", StringComparison.OrdinalIgnoreCase) ? aPath : "pack://application:,,,/" + aPath);
            lBitmap.CacheOption = BitmapCacheOption.OnLoad;
            lBitmap.EndInit();
            lBitmap.Freeze();
            return lBitmap;
        }

        private static RepeatBehavior ToRepeat(int aRepeatCount)
        {
            return aRepeatCount < 0 ? RepeatBehavior.Forever : new RepeatBehavior(Math.Max(1, aRepeatCount));
        }

        /// <summary>
        /// Starts aAnims on aTarget. A finite group takes the pending ending and hands it back when its
        /// last clock completes; an endless group replaces the target's earlier loops and keeps the
        /// ending. With no target or nothing to run, the pending ending is handed back at once.
        /// </summary>
        private void Start(UIElement aTarget, List<KeyValuePair<DependencyProperty, AnimationTimeline>> aAnims)
        {
            bool lFinite = aAnims.TrueForAll(aP => aP.Value.RepeatBehavior != RepeatBehavior.Forever);
            Action<object> lHandler = null;
            object lArg = null;
            if (lFinite || aTarget == null)
            {
                lHandler = mEndHandler;
                lArg = mEndArg;
                mEndHandler = null;
                mEndArg = null;
            }
            if (aTarget == null || aAnims.Count == 0)
            {
                logger.Debug(mName + ": nothing to animate");
                HandBack(lHandler, lArg);
                return;
            }
            if (!lFinite)
                StopLoops(aTarget);
            int lLeft = aAnims.Count;
            foreach (KeyValuePair<DependencyProperty, AnimationTimeline> lPair in aAnims)
            {
                AnimationClock lClock = lPair.Value.CreateClock();
                if (lFinite)
                    lClock.Completed += (aSender, aArgs) => { if (--lLeft == 0) HandBack(lHandler, lArg); };
                else
                    AddLoop(aTarget, lClock);
                aTarget.ApplyAnimationClock(lPair.Key, lClock, HandoffBehavior.SnapshotAndReplace);
            }
        }

        private static void AddLoop(UIElement aTarget, AnimationClock aClock)
        {
            var lClocks = aTarget.GetValue(LoopClocksProperty) as List<AnimationClock>;
            if (lClocks == null)
                aTarget.SetValue(LoopClocksProperty, lClocks = new List<AnimationClock>());
            lClocks.Add(aClock);
        }
    }
}
