/*
 * Connects .NET delegates to the progress, start, stop and error events of a COM object's
 * _IRtmpComEvents connection point. The constructor only stores the object as an
 * IConnectionPointContainer. The first handler added runs Init, which looks up the connection
 * point and creates the sink list. Each add advises a new sink helper and keeps the returned
 * cookie and the handler in it. Each remove unadvises the first sink holding an equal handler of
 * that kind; when that was the last sink, it releases the connection point and clears both fields
 * so the next add starts over. All add and remove methods lock on the instance.
 */
namespace ElmeLix
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    internal sealed partial class _IRtmpComEvents_EventProvider : _IRtmpComEvents_Event, IDisposable
    {
        /// <summary>
        /// Set only by the constructor, through a cast that throws InvalidCastException if the
        /// argument does not implement IConnectionPointContainer.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// One sink per added handler that has not been removed; null before the first add and
        /// after the last remove.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Also serves as the initialized flag: null means Init must run before the next Advise.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Called only from the add methods with the lock held and only while the connection point
        /// is null, so the new empty list never discards advised sinks.
        /// </summary>
        private void Init()
        {
            IConnectionPoint point = null;
            // The connection point is found by the GUID declared on the _IRtmpComEvents interface
            // type.
            Guid guid = typeof(_IRtmpComEvents).GUID;
            this.m_ConnectionPointContainer.FindConnectionPoint(ref guid, out point);
            this.m_ConnectionPoint = point;
            this.m_aEventSinkHelpers = new ArrayList();
        }

        /// <summary>
        /// Each call creates its own sink, so adding the same handler twice gives two sinks, two
        /// cookies and two calls per event.
        /// </summary>
        public void add_RtmpProgress(_IRtmpComEvents_RtmpProgressEventHandler handler)
        {
            lock (this)
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IRtmpComEvents_SinkHelper item = new _IRtmpComEvents_SinkHelper();
                int pdwCookie = 0;
                // The sink is advised before it is stored; the cookie returned here is what
                // Unadvise needs later.
                this.m_ConnectionPoint.Advise(item, out pdwCookie);
                item.m_dwCookie = pdwCookie;
                // Only this delegate field is set, so the sink serves just this event kind, and
                // remove_RtmpProgress matches on this field alone.
                item.m_RtmpProgressDelegate = handler;
                this.m_aEventSinkHelpers.Add(item);
            }
        }

        /// <summary>
        /// Same steps as add_RtmpProgress, with the handler kept in the start delegate field.
        /// </summary>
        public void add_RtmpStart(_IRtmpComEvents_RtmpStartEventHandler handler)
        {
            lock (this)
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IRtmpComEvents_SinkHelper item = new _IRtmpComEvents_SinkHelper();
                int pdwCookie = 0;
                this.m_ConnectionPoint.Advise(item, out pdwCookie);
                item.m_dwCookie = pdwCookie;
                item.m_RtmpStartDelegate = handler;
                this.m_aEventSinkHelpers.Add(item);
            }
        }

        /// <summary>
        /// Same steps as add_RtmpProgress, with the handler kept in the stop delegate field.
        /// </summary>
        public void add_RtmpStop(_IRtmpComEvents_RtmpStopEventHandler handler)
        {
            lock (this)
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IRtmpComEvents_SinkHelper item = new _IRtmpComEvents_SinkHelper();
                int pdwCookie = 0;
                this.m_ConnectionPoint.Advise(item, out pdwCookie);
                item.m_dwCookie = pdwCookie;
                item.m_RtmpStopDelegate = handler;
                this.m_aEventSinkHelpers.Add(item);
            }
        }

        /// <summary>
        /// Same steps as add_RtmpProgress, with the handler kept in the error delegate field.
        /// </summary>
        public void add_RtmpError(_IRtmpComEvents_RtmpErrorEventHandler handler)
        {
            lock (this)
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IRtmpComEvents_SinkHelper item = new _IRtmpComEvents_SinkHelper();
                int pdwCookie = 0;
                this.m_ConnectionPoint.Advise(item, out pdwCookie);
                item.m_dwCookie = pdwCookie;
                item.m_RtmpErrorDelegate = handler;
                this.m_aEventSinkHelpers.Add(item);
            }
        }

        /// <summary>
        /// No connection is made here; the connection point is looked up only when the first
        /// handler is added.
        /// </summary>
        public _IRtmpComEvents_EventProvider(object pContainer)
        {
            this.m_ConnectionPointContainer = (IConnectionPointContainer)pContainer;
        }

        /// <summary>
        /// Runs the Finalize cleanup at once, then GC.SuppressFinalize stops the garbage collector
        /// from calling the finalizer for this object later.
        /// </summary>
        public void Dispose()
        {
            this.Finalize();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Removing a handler that was never added, or removing one after the last sink is gone and
        /// the list is null, does nothing.
        /// </summary>
        public void remove_RtmpProgress(_IRtmpComEvents_RtmpProgressEventHandler handler)
        {
            lock (this)
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    // count is read before RemoveAt, so it holds the size before the removal; the
                    // break right after a removal keeps the shortened list from being indexed
                    // again.
                    int count = this.m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; index++)
                    {
                        _IRtmpComEvents_SinkHelper helper = (_IRtmpComEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                        // Delegate equality compares target and method, so a separately created
                        // delegate for the same method and object still matches; only the first
                        // match is removed.
                        if ((helper.m_RtmpProgressDelegate != null) && helper.m_RtmpProgressDelegate.Equals(handler))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(index);
                            this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            // Example: with one sink left, count is 1, so after unadvising it the
                            // connection point is released and both fields are nulled, and the
                            // next add calls Init again; with three sinks count is 3 and the
                            // connection point is kept.
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as remove_RtmpProgress, matching on the start delegate field.
        /// </summary>
        public void remove_RtmpStart(_IRtmpComEvents_RtmpStartEventHandler handler)
        {
            lock (this)
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; index++)
                    {
                        _IRtmpComEvents_SinkHelper helper = (_IRtmpComEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                        if ((helper.m_RtmpStartDelegate != null) && helper.m_RtmpStartDelegate.Equals(handler))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(index);
                            this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as remove_RtmpProgress, matching on the stop delegate field.
        /// </summary>
        public void remove_RtmpStop(_IRtmpComEvents_RtmpStopEventHandler handler)
        {
            lock (this)
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; index++)
                    {
                        _IRtmpComEvents_SinkHelper helper = (_IRtmpComEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                        if ((helper.m_RtmpStopDelegate != null) && helper.m_RtmpStopDelegate.Equals(handler))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(index);
                            this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as remove_RtmpProgress, matching on the error delegate field.
        /// </summary>
        public void remove_RtmpError(_IRtmpComEvents_RtmpErrorEventHandler handler)
        {
            lock (this)
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    for (int index = 0; index < count; index++)
                    {
                        _IRtmpComEvents_SinkHelper helper = (_IRtmpComEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                        if ((helper.m_RtmpErrorDelegate != null) && helper.m_RtmpErrorDelegate.Equals(handler))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(index);
                            this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }
    }
}
