/*
 * Animates numeric properties of arbitrary objects from their current value to a target value in
 * equal steps, driven by a Windows Forms timer that ticks every 30 ms. Callers register properties
 * with add and then call run. Each tick moves every unfinished item one step. Once the step count
 * is used up, the timer is disposed, every item is set exactly to its destination, and
 * TransitionCompletedEvent fires. Values pass through Double, so the property type must convert
 * both ways with Convert.ChangeType.
 */
using Commons;
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace Commons
{
    public class LinearTransition
    {
        private const Int32 cStepDurationMs = 30;

        /// <summary>
        /// The empty default handler lets Invoke be called without a null check.
        /// </summary>
        public event EventHandler<EventArgs> TransitionCompletedEvent = (c, e) => { };
        private Int32 mTransitionTimeMs;
        private Int32 mTransitionStepsCount;
        private Int32 mCurrentStep;
        private Timer mTimer;
        private List<TransitionItem> mItems = new List<TransitionItem>();
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(LinearTransition));
        public LinearTransition(Int32 transitionTimeMs)
        {
            mTransitionTimeMs = transitionTimeMs;
            // Integer division: 100 ms gives 3 steps, and anything under 30 ms gives 0, which
            // makes run apply the final values at once.
            mTransitionStepsCount = transitionTimeMs / cStepDurationMs;
        }

        public void run()
        {
            // With no steps, the timer is skipped entirely, so an item's step value, which would
            // then be infinite or NaN, is never used.
            if (mTransitionStepsCount > 0)
            {
                mCurrentStep = 0;
                mTimer = new Timer();
                mTimer.Tick += onTimerTick;
                mTimer.Interval = cStepDurationMs;
                mTimer.Enabled = true;
            }
            else
            {
                foreach (var i in mItems)
                {
                    i.invokeFinal();
                }
                TransitionCompletedEvent.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// The starting value is read when add is called, not when run starts, and the step size is
        /// fixed by the constructor's step count.
        /// </summary>
        public void add(Object target, String propertyName, Object destinationValue)
        {
            mItems.Add(new TransitionItem(target, propertyName, destinationValue, mTransitionStepsCount));
        }

        private void onTimerTick(object sender, EventArgs e)
        {
            try
            {
                // With 3 steps, ticks 1 to 3 move the items and tick 4 finishes; item results
                // cannot end the loop early, because progress is already true inside the budget.
                var progress = ++mCurrentStep <= mTransitionStepsCount;
                if (progress)
                {
                    foreach (var i in mItems)
                    {
                        if (!i.isDone)
                        {
                            progress = i.invokeStep() || progress; // NOTE: We have to use it in this order, so the 'invokeStep()' does not get skipped when the 'progress' is already 'true'.
                        }
                    }
                }
                // Applying invokeFinal corrects drift from repeated Double additions, so each
                // property lands exactly on its destination.
                if (!progress)
                {
                    mTimer.Enabled = false;
                    mTimer.Dispose();
                    mTimer = null;
                    foreach (var i in mItems)
                    {
                        i.invokeFinal();
                    }
                    TransitionCompletedEvent.Invoke(this, new EventArgs());
                }
            }
            catch (Exception exception)
            {
                // The exception is logged and not rethrown, and the timer stays enabled, so the
                // next tick runs again.
                m_Logger.Error("onTimerTick() failed.", exception);
            }
        }

        private class TransitionItem
        {
            public bool isDone { get; private set; }
            private Object mTarget;
            private PropertyInfo mProperty;
            private Double mSourceValue;
            private Double mDestinationValue;
            private Double mStepValue;
            private Double mCurrentValue;
            private Boolean mIncrement = true;
            private readonly ILog m_Logger = LogManager.GetLogger(typeof(TransitionItem));
            public TransitionItem(Object target, String propertyName, Object destinationValue, Int32 stepsCount)
            {
                try
                {
                    mTarget = target;
                    mProperty = mTarget.GetType().GetProperty(propertyName);
                    if (mProperty == null)
                    {
                        throw new Exception("Invalid property name: " + propertyName);
                    }
                    // A value that cannot convert to Double throws here, and the rethrow makes add
                    // fail for the caller.
                    mSourceValue = (Double)Convert.ChangeType(mProperty.GetValue(mTarget, null), typeof(Double));
                    mCurrentValue = mSourceValue;
                    mDestinationValue = (Double)Convert.ChangeType(destinationValue, typeof(Double));
                    mIncrement = mDestinationValue >= mSourceValue;
                    // From 10 to 40 over 3 steps gives 10 per step; a decreasing target gives a
                    // negative step.
                    mStepValue = (mDestinationValue - mSourceValue) / stepsCount;
                    // An item already at or past its destination starts done, and the tick loop
                    // never steps it.
                    isDone = mIncrement ? mCurrentValue >= mDestinationValue : mCurrentValue <= mDestinationValue;
                }
                catch (Exception exception)
                {
                    m_Logger.Error("ctor() failed.", exception);
                    throw;
                }
            }

            public void invokeFinal()
            {
                try
                {
                    // The value is converted back to the property's own type, so integer
                    // properties receive a rounded value.
                    mProperty.SetValue(mTarget, Convert.ChangeType(mDestinationValue, mProperty.PropertyType), null);
                }
                catch (Exception exception)
                {
                    m_Logger.Error("invokeFinal() failed.", exception);
                    throw;
                }
            }

            public Boolean invokeStep()
            {
                try
                {
                    // The property is written before mCurrentValue is advanced, so a failing
                    // SetValue leaves the tracked value unchanged.
                    mProperty.SetValue(mTarget, Convert.ChangeType(mCurrentValue + mStepValue, mProperty.PropertyType), null);

                    mCurrentValue += mStepValue;
                    isDone = mIncrement ? mCurrentValue >= mDestinationValue : mCurrentValue <= mDestinationValue;
                    // Returns true while the destination has not yet been reached or passed.
                    return !isDone;
                }
                catch (Exception exception)
                {
                    m_Logger.Error("invokeStep() failed.", exception);
                    throw;
                }
            }
        }
    }
}
