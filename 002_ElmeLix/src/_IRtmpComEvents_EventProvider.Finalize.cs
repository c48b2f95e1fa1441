namespace ElmeLix
{
    using System;
    using System.Runtime.InteropServices;

    internal sealed partial class _IRtmpComEvents_EventProvider
    {
        /// <summary>
        /// The clean-up Dispose runs under this name: every sink still advised is unadvised and the
        /// connection point is released. Failures are ignored, as the component may already be
        /// gone.
        /// </summary>
#pragma warning disable 0465 // the class has no destructor for this method to interfere with
        private void Finalize()
#pragma warning restore 0465
        {
            lock (this)
            {
                try
                {
                    if (this.m_ConnectionPoint != null)
                    {
                        int count = this.m_aEventSinkHelpers.Count;
                        for (int index = 0; index < count; index++)
                        {
                            _IRtmpComEvents_SinkHelper helper = (_IRtmpComEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                            this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                        }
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
