/*
 * Lets the player pick a travel distance or a speed by mapping each 1-based scrollbar position
 * onto a table of integers. The constructor builds the distance table, and Init picks the mode,
 * swapping in a short impulse and warp table for speed. Each thumb move asks the caller whether
 * the target lies in another quadrant. It then recolours the labels, sets the go button through a
 * callback and reports the chosen entry back through another callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using DorvaLix;
using static DorvaLix.Utility;

namespace ClassicTrek
{
    /// <summary>
    /// Interaction logic for VariableDistanceControl.xaml
    /// </summary>
    public partial class VariableDistanceControl : UserControl
    {
        #region Fields (8) 

        bool mIgnoreEvents;
        /// <summary>
        /// Indexed by thumb position minus one; distance entries are hundredths shown divided by
        /// 100, speed entries are 0 for impulse and warp factors otherwise.
        /// </summary>
        List<int> mHundredVals;
        private Action<int> mValueChanged;
        private Action<bool> mEnableGoButton;
        private Func<bool?> mIsDifferentQuadrant;
        private string mType;
        private EquipmentItem mImpEng;
        private EquipmentItem mWarpEng;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// Construct the Variable Distance control
        /// </summary>
        public VariableDistanceControl()
        {
            this.InitializeComponent();
			mIgnoreEvents = false;

            SetupVariableDistance();
            if (speedScrollBar != null)
                speedScrollBar.Maximum = mHundredVals.Count;
        }

        /// <summary>
        /// Any mType other than "d" gives speed mode, which starts at "0.02": 0.02 × 100 = 2
        /// matches entry 2 at index 1, so the thumb sits at position 2 and reads Warp 2.
        /// </summary>
        public void Init(Action<int> aValueChanged, Action<bool> aEnableGoButton, Func<bool?> aIsDifferentQuadrant, string aType, EquipmentItem aImpEng, EquipmentItem aWarpEng)
        {
            mValueChanged = aValueChanged;
            mEnableGoButton = aEnableGoButton;
            mIsDifferentQuadrant = aIsDifferentQuadrant;
            mType = aType;
            mImpEng = aImpEng;
            mWarpEng = aWarpEng;
            if (mType == "d")
            {
                descLbl.Content = "Distance";
                speedScrollBar.Maximum = mHundredVals.Count;
                SetEnergyTimeLabels(0, 0);
                speedScrollBar.LargeChange = 5;
            }
            else
            {
                descLbl.Content = "Speed";
                SetupVariableSpeed();                                       // already had 0 on there for impulse
                speedScrollBar.Maximum = mHundredVals.Count;
                SetThumbValue("0.02");
                speedScrollBar.LargeChange = 2;
            }
        }

        /// <summary>
        /// Below 1 energy both labels are blanked; otherwise ten star ticks make one stardate, so
        /// 25 ticks reads "2.50 Stardates".
        /// </summary>
        public void SetEnergyTimeLabels(int aEnergy, double aStarTicks)
        {
            if (aEnergy < 1)
            {
                energyLbl.Content = "";
                timeLbl.Content = "";
            }
            else
            {
                energyLbl.Content = aEnergy + " Energy";
                timeLbl.Content = (aStarTicks / 10.0).ToString("0.00") + " Stardates";
            }
        }

        /// <summary>
        /// Unparseable text leaves the thumb unmoved. The invariant culture means "1.5" always
        /// parses with a dot; it scales to 150, the nearest distance entry is 150 at index 23, and
        /// the thumb moves to 24 after clamping to the scrollbar range.
        /// </summary>
        public void SetThumbValue(string aDecimalValue)
        {
            double val;
            if (!Double.TryParse(aDecimalValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val))
                return;
            int setVal = (int)(val * 100);
            int thumbVal = ToNearestHundredIndex(setVal) + 1;
            if (thumbVal < speedScrollBar.Minimum)
                thumbVal = (int)speedScrollBar.Minimum;
            else if (thumbVal > speedScrollBar.Maximum)
                thumbVal = (int)speedScrollBar.Maximum;

            speedScrollBar.Value = thumbVal;
        }

        #endregion Constructors 

        #region Methods (12) 

        private void Grid_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            SetScrollbarThumb();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            SetScrollbarThumb();
        }

        /// <summary>
        /// WPF draws the thumb as ViewportSize/(range + ViewportSize) of the track; with
        /// ViewportSize = range·f/(1−f) that ratio is f, so the thumb covers 1/Maximum of the
        /// track, an eighth for the speed table's 8 entries.
        /// </summary>
        private void SetScrollbarThumb()
        {
            double stepFraction = 1.0 / speedScrollBar.Maximum;
            speedScrollBar.ViewportSize = (speedScrollBar.Maximum - speedScrollBar.Minimum) * stepFraction / (1 - stepFraction);
        }

        internal void SetMaximum(int aMax)
        {
            speedScrollBar.Maximum = aMax;
        }

        private void speedScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            bool? differentQuadrant = mIsDifferentQuadrant?.Invoke();       // if mIsDifferentQuadrant is not null, invoke it and get value
            // A missing callback (events raised before Init) leaves the labels and the go button
            // untouched, as does a null answer (a distance past the galaxy's edge) in speed mode.
            // Distance mode does not use the answer, so the new distance always goes on.
            if (differentQuadrant == null && mType != "d")
                return;
            UpdateValues(differentQuadrant == true);
        }

        /// <summary>
        /// Distance mode shows the entry in green, e.g. thumb 19 reads 100 and shows "1.00", and
        /// leaves the go button alone. Speed mode calls the go-button callback without a null
        /// check, so Init must have supplied it.
        /// </summary>
        public void UpdateValues(bool aIsDifferentQuadrant)
        {
            int dist;
            if (mType == "d")
            {
                dist = ToVariableDistance((int)speedScrollBar.Value);
                distanceLbl.Content = (dist / 100.0).ToString("0.00");
                distanceLbl.Foreground = Brushes.Green;
                mValueChanged?.Invoke(dist);
            }
            else
            {
                // potentially in another quadrant, so get impulseLevel/warpLevel from the Enterprise and work out the values
                //   based on that (not the latest warp/impulse that the Enterprise arrived at)
                mImpEng = Work.GetEnterpriseEquipment(EquipmentItem.EquipmentType.IMPULSE_DRIVE);
                mWarpEng = Work.GetEnterpriseEquipment(EquipmentItem.EquipmentType.WARP_DRIVE);
                if (mImpEng == null || mWarpEng == null)
                {
                    // With an engine missing, the label colours, the go button state and the
                    // reported value all stay as they were.
                    distanceLbl.Content = "";
                    return;
                }

                // Thumb position 1 maps to the 0 entry, so speedIndex 0 means impulse.
                int speedIndex = (int)speedScrollBar.Value - 1;
                dist = ToVariableDistance((int)speedScrollBar.Value);
                // Impulse needs the same quadrant and an impulse drive at WEAK or better.
                if (speedIndex == 0)
                {
                    distanceLbl.Content = "Impulse";
                    if (aIsDifferentQuadrant)
                    {
                        distanceLbl.Foreground = Brushes.Gray;
                        energyLbl.Foreground = Brushes.Gray;
                        timeLbl.Foreground = Brushes.Gray;
                        mEnableGoButton(false);
                    }
                    else if (mImpEng.EquipLevelValue < EquipmentItem.EquipLevelType.WEAK)               // impulse is damaged
                    {
                        distanceLbl.Foreground = Brushes.DarkRed;
                        energyLbl.Foreground = Brushes.Gray;
                        timeLbl.Foreground = Brushes.Gray;
                        mEnableGoButton(false);
                    }
                    else
                    {
                        distanceLbl.Foreground = Brushes.Purple;
                        energyLbl.Foreground = Brushes.Black;
                        timeLbl.Foreground = Brushes.Black;
                        mEnableGoButton(true);
                    }
                }
                else
                {
                    distanceLbl.Content = "Warp " + dist;
                    int maxWarp = EquipmentItem.GetMaxWarp(mWarpEng);

                    // Warp needs a different quadrant, and the colour grades the overrun past
                    // maxWarp. With maxWarp 6, warp 9 is gray and blocked, 8 red, 7 dark khaki,
                    // and 2 to 6 blue; a maxWarp of 0 blocks every warp.
                    if (!aIsDifferentQuadrant || dist > (maxWarp + 2) || maxWarp == 0) // probably not possible, unless the different quadrant is *right* next to this one
                    {
                        distanceLbl.Foreground = Brushes.Gray;
                        energyLbl.Foreground = Brushes.Gray;
                        timeLbl.Foreground = Brushes.Gray;
                        mEnableGoButton(false);
                    }
                    else if (dist > (maxWarp + 1))
                    {
                        distanceLbl.Foreground = Brushes.Red;
                        energyLbl.Foreground = Brushes.Red;
                        timeLbl.Foreground = Brushes.Red;
                        mEnableGoButton(true);
                    }
                    else if (dist > maxWarp)
                    {
                        distanceLbl.Foreground = Brushes.DarkKhaki;
                        energyLbl.Foreground = Brushes.DarkKhaki;
                        timeLbl.Foreground = Brushes.DarkKhaki;
                        mEnableGoButton(true);
                    }
                    else
                    {
                        distanceLbl.Foreground = Brushes.Blue;
                        energyLbl.Foreground = Brushes.Black;
                        timeLbl.Foreground = Brushes.Black;
                        mEnableGoButton(true);
                    }
                }
                // Reports 0 for impulse or the warp factor otherwise, even when the go button was
                // just disabled.
                mValueChanged?.Invoke(dist);
            }
        }

        /// <summary>
        /// Thumb 1 is impulse and thumbs 2 to 8 are warp 2, 4, 5, 6, 7, 8 and 9; warp 1 and 3
        /// cannot be picked.
        /// </summary>
        private void SetupVariableSpeed()
        {
            mHundredVals = new List<int>();
			mHundredVals.Add(0);
			mHundredVals.Add(2);
			mHundredVals.Add(4);
			mHundredVals.Add(5);
			mHundredVals.Add(6);
			mHundredVals.Add(7);
			mHundredVals.Add(8);
			mHundredVals.Add(9);
        }
        
        /// <summary>
        /// 73 entries in hundredths: 0.05 steps from 0.10 to 0.95, 0.10 steps up to 2.90 and 0.20
        /// steps up to 9.80, so short range gets the finest steps.
        /// </summary>
        private void SetupVariableDistance()
        {
            mHundredVals = new List<int>();
            int i;
            for (i = 10; i < 100; i += 5)
                mHundredVals.Add(i);
            for (i = 100; i < 300; i += 10)
                mHundredVals.Add(i);
            for (i = 300; i < 1000; i += 20)
                mHundredVals.Add(i);
        }

        /// <summary>
        /// Returns the 0-based index of the entry nearest hundVal. The strict comparison keeps the
        /// earlier entry on a tie, so 105 picks 100 over 110; an input 999 or more from every entry
        /// falls back to index 0.
        /// </summary>
        public int ToNearestHundredIndex(int hundVal)
        {
            int ndx = -1;
            int delta = 999;
            for (int i = 0; i < mHundredVals.Count; i++)
            {
                if (Math.Abs(mHundredVals[i] - hundVal) < delta)
                {
                    delta = Math.Abs(mHundredVals[i] - hundVal);
                    ndx = i;
                }
            }
            if (ndx < 0)
                return 0;
            return ndx;
        }

        /// <summary>
        /// Position 1 reads index 0; a position past the table's count, or no table, gives 0.
        /// </summary>
        private int ToVariableDistance(int value)
        {
            if (mHundredVals != null && value <= mHundredVals.Count)
                return mHundredVals[value - 1];
            return 0;
        }

        /// <summary>
        /// Raw thumb position, not the mapped table entry.
        /// </summary>
        internal string GetThumbValueString()
        {
            return speedScrollBar.Value.ToString() ;
        }

        public double GetThumbValue()
        {
            return ToVariableDistance((int)speedScrollBar.Value);
        }

        #endregion Methods 

    }
}
