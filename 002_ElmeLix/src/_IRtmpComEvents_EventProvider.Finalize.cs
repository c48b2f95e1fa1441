/*
 * Routes the four explicit events of _IRtmpComEvents_Event to the add_ and remove_ methods of this
 * partial class. On clean-up it unadvises each sink helper held in m_aEventSinkHelpers, then
 * releases the connection point.
 */
namespace ElmeLix
{
    using System;
    using System.Runtime.InteropServices;

    internal sealed partial class _IRtmpComEvents_EventProvider
    {
        /// <summary>
        /// The events are explicit implementations, so callers reach them only through the
        /// interface type.
        /// </summary>
        event _IRtmpComEvents_RtmpProgressEventHandler _IRtmpComEvents_Event.RtmpProgress
        {
            add { this.add_RtmpProgress(value); }
            remove { this.remove_RtmpProgress(value); }
        }

        event _IRtmpComEvents_RtmpStartEventHandler _IRtmpComEvents_Event.RtmpStart
        {
            add { this.add_RtmpStart(value); }
            remove { this.remove_RtmpStart(value); }
        }

        event _IRtmpComEvents_RtmpStopEventHandler _IRtmpComEvents_Event.RtmpStop
        {
            add { this.add_RtmpStop(value); }
            remove { this.remove_RtmpStop(value); }
        }

        event _IRtmpComEvents_RtmpErrorEventHandler _IRtmpComEvents_Event.RtmpError
        {
            add { this.add_RtmpError(value); }
            remove { this.remove_RtmpError(value); }
        }

        /// <summary>
        /// The clean-up Dispose runs under this name: every sink still advised is unadvised and the
        /// connection point is released. Failures are ignored, as the component may already be
        /// gone.
        /// </summary>
#pragma warning disable 0465 // the class has no destructor for this method to interfere with
        private void Finalize()
#pragma warning restore 0465
        {
            // The instance lock is taken, so code that changes the sinks under the same lock
            // cannot alter the list during the walk.
            lock (this)
            {
                try
                {
                    if (this.m_ConnectionPoint != null)
                    {
                        // Each helper's cookie is the token Unadvise needs to detach that sink.
                        int count = this.m_aEventSinkHelpers.Count;
                        for (int index = 0; index < count; index++)
                        {
                            _IRtmpComEvents_SinkHelper helper = (_IRtmpComEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                            this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        }
                        // Released after the loop, because Unadvise needs the live connection
                        // point.
                        Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
