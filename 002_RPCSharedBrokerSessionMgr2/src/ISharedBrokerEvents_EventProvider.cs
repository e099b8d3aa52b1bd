/*
 * Lets .NET code subscribe to a COM object's events through its COM connection point, one sink per
 * handler. The constructor keeps the object's connection point container. The first handler added
 * to any event looks up one connection point and creates the list of sink helpers. Each added
 * handler gets its own new sink helper, which is advised on that connection point and appended to
 * the list. Removing a handler unadvises its helper, and when the last one goes the connection
 * point is released so the next add starts over. All eight events share one list and one lock.
 */
namespace RPCSharedBrokerSessionMgr2 {
    using System;
    using System.Runtime.InteropServices;
    using System.Collections;

    /// <summary>
    /// Provides the implementation of the connection point container pattern from the implementing class to the consumers.
    /// </summary>
    [ComVisible(false), TypeLibType(TypeLibTypeFlags.FHidden)]
    internal sealed partial class ISharedBrokerEvents_EventProvider : ISharedBrokerEvents_Event, IDisposable {
        /// <summary>
        /// Set once in the constructor and never reassigned, so every later lookup of the
        /// connection point goes through this same container.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Holds every advised sink helper for all eight events together. It stays null until the
        /// first add, and it is set back to null when the last helper is removed.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Set only by Init and cleared only when the last helper is removed. Each add checks it
        /// for null to decide whether the connection point must be looked up first.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// The cast fails with an exception if the object does not expose a connection point
        /// container. Nothing is advised here; connecting waits for the first handler.
        /// </summary>
        public ISharedBrokerEvents_EventProvider(Object container) {
            m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)container;
        }

        /// <summary>
        /// Called only from the add accessors, while holding the lock and only when
        /// m_ConnectionPoint is null. It always starts a new, empty helper list.
        /// </summary>
        void Init() {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint pICP = null;
            // Identifies the outgoing interface whose connection point is requested from the
            // container.
            System.Guid iid = new System.Guid(new byte[] {0xED, 0xBF, 0x74, 0x46, 0xD6, 0x16,
                0x0F, 0x47, 0x95, 0x59, 0xD8, 0x1A, 0x7E, 0x08, 0x94, 0x7C});
            m_ConnectionPointContainer.FindConnectionPoint(ref iid, out pICP);
            // Assigned only after FindConnectionPoint returns. If the lookup throws, the field
            // stays null and the next add calls Init again.
            m_ConnectionPoint = pICP;
            m_aEventSinkHelpers = new ArrayList();
        }

        /// <summary>
        /// Each add advises a new sink helper carrying only this delegate. Each remove unadvises
        /// the first helper whose stored delegate equals the one given. Adding the same delegate
        /// twice creates two helpers and two advisements, so it must also be removed twice.
        /// </summary>
        public event ISharedBrokerEvents_OnLogoutEventHandler OnLogout {
            add {
                lock(this) {
                    // Covers both the first subscription and the first one after a full release,
                    // since both leave the connection point null.
                    if (m_ConnectionPoint==null) {
                        Init();
                    }
                    ISharedBrokerEvents_SinkHelper eventSinkHelper = new ISharedBrokerEvents_SinkHelper();
                    // If Advise throws, the helper is never added to the list, so nothing is left
                    // to unadvise for it. The cookie is kept on the helper because Unadvise needs
                    // it to detach this exact sink.
                    m_ConnectionPoint.Advise(eventSinkHelper, out eventSinkHelper.m_dwCookie);
                    // The delegate is stored only after Advise has succeeded and returned a
                    // cookie.
                    eventSinkHelper.m_OnLogoutDelegate = value;
                    m_aEventSinkHelpers.Add(eventSinkHelper);
                }
            }
            remove {
                lock(this) {
                    if (m_aEventSinkHelpers!=null) {
                        // Count is read before RemoveAt, so a value of 1 means the helper being
                        // removed is the only one left in the list.
                        int count = m_aEventSinkHelpers.Count;
                        for (int index=0; index<count; index++) {
                            ISharedBrokerEvents_SinkHelper eventSinkHelper = (ISharedBrokerEvents_SinkHelper) m_aEventSinkHelpers[index];
                            // Helpers created by the other events leave this delegate field null,
                            // so this check skips them. Delegate Equals matches on target and
                            // method, so a new delegate built from the same method and target
                            // still matches.
                            if (eventSinkHelper.m_OnLogoutDelegate!=null && eventSinkHelper.m_OnLogoutDelegate.Equals(value)) {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                                // Example: two OnLogout handlers and one OnLoginError handler give
                                // a list of three. Removing both OnLogout handlers reads counts of
                                // 3 and then 2, so the connection point stays. Removing the
                                // OnLoginError handler then reads 1, so the connection point is
                                // released and both fields are cleared.
                                if (count==1) {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                // Stops after the first match, so only one subscription is removed
                                // per call. A remove with no match, or when the list is null,
                                // changes nothing.
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same pattern as OnLogout but stores the delegate in its own field on the
        /// helper. Adds to this event and to any other event all go into the one shared list.
        /// </summary>
        public event ISharedBrokerEvents_OnRpcCallRecordedEventHandler OnRpcCallRecorded {
            add {
                lock(this) {
                    if (m_ConnectionPoint==null) {
                        Init();
                    }
                    ISharedBrokerEvents_SinkHelper eventSinkHelper = new ISharedBrokerEvents_SinkHelper();
                    m_ConnectionPoint.Advise(eventSinkHelper, out eventSinkHelper.m_dwCookie);
                    eventSinkHelper.m_OnRpcCallRecordedDelegate = value;
                    m_aEventSinkHelpers.Add(eventSinkHelper);
                }
            }
            remove {
                lock(this) {
                    if (m_aEventSinkHelpers!=null) {
                        int count = m_aEventSinkHelpers.Count;
                        // Walks the whole shared list, because helpers for this event can sit
                        // anywhere among helpers for the other events.
                        for (int index=0; index<count; index++) {
                            ISharedBrokerEvents_SinkHelper eventSinkHelper = (ISharedBrokerEvents_SinkHelper) m_aEventSinkHelpers[index];
                            if (eventSinkHelper.m_OnRpcCallRecordedDelegate!=null && eventSinkHelper.m_OnRpcCallRecordedDelegate.Equals(value)) {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                                // The connection point is released only when no helper for any
                                // event remains, not when the last helper of this one event goes.
                                if (count==1) {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Handlers receive a client's unique id and its connection kind, per the event interface.
        /// Subscribing works the same way as for the other events.
        /// </summary>
        public event ISharedBrokerEvents_OnClientConnectEventHandler OnClientConnect {
            add {
                lock(this) {
                    if (m_ConnectionPoint==null) {
                        Init();
                    }
                    ISharedBrokerEvents_SinkHelper eventSinkHelper = new ISharedBrokerEvents_SinkHelper();
                    // Every helper is advised on the same connection point, so each subscription
                    // has its own cookie even when handlers belong to different events.
                    m_ConnectionPoint.Advise(eventSinkHelper, out eventSinkHelper.m_dwCookie);
                    eventSinkHelper.m_OnClientConnectDelegate = value;
                    m_aEventSinkHelpers.Add(eventSinkHelper);
                }
            }
            remove {
                lock(this) {
                    if (m_aEventSinkHelpers!=null) {
                        int count = m_aEventSinkHelpers.Count;
                        for (int index=0; index<count; index++) {
                            ISharedBrokerEvents_SinkHelper eventSinkHelper = (ISharedBrokerEvents_SinkHelper) m_aEventSinkHelpers[index];
                            if (eventSinkHelper.m_OnClientConnectDelegate!=null && eventSinkHelper.m_OnClientConnectDelegate.Equals(value)) {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                                if (count==1) {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same add and remove logic, keyed on the client-disconnect delegate field of
        /// each helper.
        /// </summary>
        public event ISharedBrokerEvents_OnClientDisconnectEventHandler OnClientDisconnect {
            add {
                lock(this) {
                    if (m_ConnectionPoint==null) {
                        Init();
                    }
                    ISharedBrokerEvents_SinkHelper eventSinkHelper = new ISharedBrokerEvents_SinkHelper();
                    m_ConnectionPoint.Advise(eventSinkHelper, out eventSinkHelper.m_dwCookie);
                    eventSinkHelper.m_OnClientDisconnectDelegate = value;
                    m_aEventSinkHelpers.Add(eventSinkHelper);
                }
            }
            remove {
                lock(this) {
                    if (m_aEventSinkHelpers!=null) {
                        int count = m_aEventSinkHelpers.Count;
                        for (int index=0; index<count; index++) {
                            ISharedBrokerEvents_SinkHelper eventSinkHelper = (ISharedBrokerEvents_SinkHelper) m_aEventSinkHelpers[index];
                            if (eventSinkHelper.m_OnClientDisconnectDelegate!=null && eventSinkHelper.m_OnClientDisconnectDelegate.Equals(value)) {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                                if (count==1) {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same add and remove logic, keyed on the context-changed delegate field.
        /// </summary>
        public event ISharedBrokerEvents_OnContextChangedEventHandler OnContextChanged {
            add {
                lock(this) {
                    if (m_ConnectionPoint==null) {
                        Init();
                    }
                    ISharedBrokerEvents_SinkHelper eventSinkHelper = new ISharedBrokerEvents_SinkHelper();
                    m_ConnectionPoint.Advise(eventSinkHelper, out eventSinkHelper.m_dwCookie);
                    eventSinkHelper.m_OnContextChangedDelegate = value;
                    m_aEventSinkHelpers.Add(eventSinkHelper);
                }
            }
            remove {
                lock(this) {
                    if (m_aEventSinkHelpers!=null) {
                        int count = m_aEventSinkHelpers.Count;
                        for (int index=0; index<count; index++) {
                            ISharedBrokerEvents_SinkHelper eventSinkHelper = (ISharedBrokerEvents_SinkHelper) m_aEventSinkHelpers[index];
                            if (eventSinkHelper.m_OnContextChangedDelegate!=null && eventSinkHelper.m_OnContextChangedDelegate.Equals(value)) {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                                if (count==1) {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same add and remove logic, keyed on the RPCB-failure delegate field.
        /// </summary>
        public event ISharedBrokerEvents_OnRPCBFailureEventHandler OnRPCBFailure {
            add {
                lock(this) {
                    if (m_ConnectionPoint==null) {
                        Init();
                    }
                    ISharedBrokerEvents_SinkHelper eventSinkHelper = new ISharedBrokerEvents_SinkHelper();
                    m_ConnectionPoint.Advise(eventSinkHelper, out eventSinkHelper.m_dwCookie);
                    eventSinkHelper.m_OnRPCBFailureDelegate = value;
                    m_aEventSinkHelpers.Add(eventSinkHelper);
                }
            }
            remove {
                lock(this) {
                    if (m_aEventSinkHelpers!=null) {
                        int count = m_aEventSinkHelpers.Count;
                        for (int index=0; index<count; index++) {
                            ISharedBrokerEvents_SinkHelper eventSinkHelper = (ISharedBrokerEvents_SinkHelper) m_aEventSinkHelpers[index];
                            if (eventSinkHelper.m_OnRPCBFailureDelegate!=null && eventSinkHelper.m_OnRPCBFailureDelegate.Equals(value)) {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                                if (count==1) {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same add and remove logic, keyed on the login-error delegate field.
        /// </summary>
        public event ISharedBrokerEvents_OnLoginErrorEventHandler OnLoginError {
            add {
                lock(this) {
                    if (m_ConnectionPoint==null) {
                        Init();
                    }
                    ISharedBrokerEvents_SinkHelper eventSinkHelper = new ISharedBrokerEvents_SinkHelper();
                    m_ConnectionPoint.Advise(eventSinkHelper, out eventSinkHelper.m_dwCookie);
                    eventSinkHelper.m_OnLoginErrorDelegate = value;
                    m_aEventSinkHelpers.Add(eventSinkHelper);
                }
            }
            remove {
                lock(this) {
                    if (m_aEventSinkHelpers!=null) {
                        int count = m_aEventSinkHelpers.Count;
                        for (int index=0; index<count; index++) {
                            ISharedBrokerEvents_SinkHelper eventSinkHelper = (ISharedBrokerEvents_SinkHelper) m_aEventSinkHelpers[index];
                            if (eventSinkHelper.m_OnLoginErrorDelegate!=null && eventSinkHelper.m_OnLoginErrorDelegate.Equals(value)) {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                                if (count==1) {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same add and remove logic, keyed on the connection-dropped delegate field.
        /// Removing this event's last helper still releases the connection point shared by all
        /// events.
        /// </summary>
        public event ISharedBrokerEvents_OnConnectionDroppedEventHandler OnConnectionDropped {
            add {
                lock(this) {
                    if (m_ConnectionPoint==null) {
                        Init();
                    }
                    ISharedBrokerEvents_SinkHelper eventSinkHelper = new ISharedBrokerEvents_SinkHelper();
                    m_ConnectionPoint.Advise(eventSinkHelper, out eventSinkHelper.m_dwCookie);
                    eventSinkHelper.m_OnConnectionDroppedDelegate = value;
                    m_aEventSinkHelpers.Add(eventSinkHelper);
                }
            }
            remove {
                lock(this) {
                    if (m_aEventSinkHelpers!=null) {
                        int count = m_aEventSinkHelpers.Count;
                        for (int index=0; index<count; index++) {
                            ISharedBrokerEvents_SinkHelper eventSinkHelper = (ISharedBrokerEvents_SinkHelper) m_aEventSinkHelpers[index];
                            if (eventSinkHelper.m_OnConnectionDroppedDelegate!=null && eventSinkHelper.m_OnConnectionDroppedDelegate.Equals(value)) {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                                // Because cleanup happens here, the state after removing the final
                                // handler of any event matches the state before the first add.
                                if (count==1) {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Runs Finalize directly, then calls GC.SuppressFinalize so the runtime does not also
        /// queue this object's finalizer later.
        /// </summary>
        public void Dispose() {
            Finalize();
            GC.SuppressFinalize(this);
        }
    }
}
