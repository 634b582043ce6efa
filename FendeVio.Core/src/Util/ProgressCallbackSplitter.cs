/*
 * Fans one progress callback out into several sub-callbacks. Each Split adds a slot that starts at
 * 0. Whenever any sub-callback reports, its slot is updated and the integer average of all slots
 * is passed to the single callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendeVio.Core.Util
{
    public sealed class ProgressCallbackSplitter
    {
        private readonly Action<int> _progressCallback;

        private readonly List<int> _progresses = new List<int>();

        //------------------------------------------------------
        //
        //  Constructors
        //
        //------------------------------------------------------

        public ProgressCallbackSplitter(Action<int> progressCallback)
        {
            if (progressCallback == null) throw new ArgumentNullException("progressCallback");

            _progressCallback = progressCallback;
        }

        //------------------------------------------------------
        //
        //  Public Methods
        //
        //------------------------------------------------------

        public Action<int> Split()
        {
            int index;
            lock (_progresses)
            {
                // The slot index is fixed when Split runs and is captured by the returned
                // callback.
                index = _progresses.Count;
                _progresses.Add(0);
            }

            return progress =>
            {
                int average;
                lock (_progresses)
                {
                    _progresses[index] = progress;

                    // The integer average counts every slot, including ones not yet reported:
                    // slots 100, 50, 0 give 50, and slots 100, 0, 0 give 33.
                    average = _progresses.Aggregate(0, (result, x) => result + x) / _progresses.Count;
                }

                // The callback is called outside the lock, so the outer callback does not hold up
                // other reporters.
                _progressCallback(average);
            };
        }
    }
}
