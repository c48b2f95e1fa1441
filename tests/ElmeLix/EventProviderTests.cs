/*
 * Tests the event provider type named by the ComEventInterface attribute on _IRtmpComEvents_Event,
 * built over a fake component that is both the connection point container and its connection
 * point. Each test creates a provider with CreateProvider, adds or removes handlers, then inspects
 * the component's Sinks and raises events on them. The handlers write into the progress list and
 * stops counter. xUnit builds a new class instance for each test, so the component, the list and
 * the counter start empty every time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using ElmeLix;
using Xunit;

namespace Tests.ElmeLix
{
    public class EventProviderTests
    {
        /// <summary>
        /// A component with the one connection point the provider looks up. It keeps the advised
        /// sinks by cookie and raises events on them as the native side does.
        /// </summary>
        private sealed class Component : IConnectionPointContainer, IConnectionPoint
        {
            /// <summary>
            /// Advised sinks keyed by cookie: Advise adds one and Unadvise removes one, so the
            /// count shows how many sinks the provider holds at any moment.
            /// </summary>
            public readonly Dictionary<int, object> Sinks = new Dictionary<int, object>();
            /// <summary>
            /// Holds the riid of the latest FindConnectionPoint call, so a test can check which
            /// event interface the provider asked for.
            /// </summary>
            public Guid RequestedInterface;
            private int nextCookie = 1;

            public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
            {
                RequestedInterface = riid;
                // Any interface id gets this same object back as the connection point.
                ppCP = this;
            }

            public void Advise(object pUnkSink, out int pdwCookie)
            {
                // Post-increment hands out 1, 2, 3 in turn, so Sinks.Add never sees a duplicate
                // key.
                pdwCookie = nextCookie++;
                Sinks.Add(pdwCookie, pUnkSink);
            }

            public void Unadvise(int dwCookie)
            {
                // Dictionary.Remove returns false for an unknown cookie instead of throwing, so
                // unadvising a cookie twice changes nothing.
                Sinks.Remove(dwCookie);
            }

            public void RaiseProgress(int progress)
            {
                // Each sink is called through the event interface, so a sink that does not
                // implement _IRtmpComEvents throws InvalidCastException here.
                foreach (object sink in Sinks.Values) ((_IRtmpComEvents)sink).RtmpProgress(progress);
            }

            public void RaiseStop()
            {
                foreach (object sink in Sinks.Values) ((_IRtmpComEvents)sink).RtmpStop();
            }

            /// <summary>
            /// The provider is not expected to call these; a call fails the test with
            /// NotSupportedException.
            /// </summary>
            public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) { throw new NotSupportedException(); }
            public void GetConnectionInterface(out Guid pIID) { throw new NotSupportedException(); }
            public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) { throw new NotSupportedException(); }
            public void EnumConnections(out IEnumConnections ppEnum) { throw new NotSupportedException(); }
        }

        private readonly Component component = new Component();
        private readonly List<int> progress = new List<int>();
        private int stops;

        private void OnProgress(int value) { progress.Add(value); }
        private void OnStop() { stops++; }
        /// <summary>
        /// These two are never subscribed; the removal test uses them as handlers that were never
        /// added.
        /// </summary>
        private void OnOtherProgress(int value) { }
        private void OnStart() { }

        /// <summary>
        /// The provider the runtime creates for a subscription to RtmpComClass: the one the event
        /// interface's ComEventInterface attribute names, over the component.
        /// </summary>
        private _IRtmpComEvents_Event CreateProvider()
        {
            // The attribute's EventProvider is the provider type, and Activator passes the
            // component as its single constructor argument.
            var named = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(typeof(_IRtmpComEvents_Event), typeof(ComEventInterfaceAttribute));
            return (_IRtmpComEvents_Event)Activator.CreateInstance(named.EventProvider, component);
        }

        [Fact]
        public void EachAddAdvisesItsOwnSinkAndAnEventReachesOnlyItsHandler()
        {
            var provider = CreateProvider();

            provider.RtmpProgress += OnProgress;
            // The same handler added twice still gets a second sink: three adds give three sinks,
            // as asserted below.
            provider.RtmpProgress += OnProgress;
            provider.RtmpStop += OnStop;

            Assert.Equal(typeof(_IRtmpComEvents).GUID, component.RequestedInterface);
            Assert.Equal(3, component.Sinks.Count);

            // Both OnProgress sinks receive 42, so the list becomes { 42, 42 }; the stop sink
            // ignores progress, so stops stays 0.
            component.RaiseProgress(42);
            Assert.Equal(new[] { 42, 42 }, progress);
            Assert.Equal(0, stops);

            component.RaiseStop();
            Assert.Equal(1, stops);
            Assert.Equal(2, progress.Count);
        }

        [Fact]
        public void RemovingAHandlerUnadvisesItsSinkAndAHandlerNeverAddedChangesNothing()
        {
            var provider = CreateProvider();
            provider.RtmpProgress += OnProgress;
            provider.RtmpStop += OnStop;

            // Removing OnOtherProgress and OnStart, which were never added, leaves both sinks in
            // place.
            provider.RtmpProgress -= OnOtherProgress;
            provider.RtmpStart -= OnStart;
            Assert.Equal(2, component.Sinks.Count);

            provider.RtmpProgress -= OnProgress;
            Assert.Single(component.Sinks);

            // Only the stop sink is left, so the progress call records nothing and the stop call
            // counts once.
            component.RaiseProgress(7);
            component.RaiseStop();
            Assert.Empty(progress);
            Assert.Equal(1, stops);
        }

        [Fact]
        public void DisposeUnadvisesEverySink()
        {
            var provider = CreateProvider();
            provider.RtmpProgress += OnProgress;
            provider.RtmpStop += OnStop;

            ((IDisposable)provider).Dispose();

            Assert.Empty(component.Sinks);
        }
    }
}
