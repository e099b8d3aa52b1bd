namespace RPCSharedBrokerSessionMgr2 {
    using System;
    using System.Runtime.InteropServices;

    internal sealed partial class ISharedBrokerEvents_EventProvider {
        /// <summary>
        /// The provider's clean-up, called by Dispose: unadvises every sink helper still in the
        /// list, releases the connection point and nulls both fields, as after the last remove.
        /// It must never throw, so whatever fails inside it is ignored.
        /// </summary>
        void Finalize() {
            lock(this) {
                if (m_ConnectionPoint!=null) {
                    try {
                        foreach (ISharedBrokerEvents_SinkHelper eventSinkHelper in m_aEventSinkHelpers) {
                            m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                        }
                        Marshal.ReleaseComObject(m_ConnectionPoint);
                    }
                    catch (Exception) {
                    }
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
        }
    }
}
