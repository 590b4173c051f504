/*
 * Waits on a handle while honouring a CancellationToken. A token that is already cancelled throws
 * at once, and a token that can never be cancelled leads to a plain wait.
 */
using System;
using System.Threading;

namespace RENSAVIK.IndustrialConnector.ShM
{
    internal static class WaitHandleExtensions
    {

        public static void WaitOne(this WaitHandle wh, CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
                throw new OperationCanceledException(ct);

            if (!ct.CanBeCanceled)
            {
                _ = wh.WaitOne();
            } else
            {
                // WaitAny reports the lowest signalled index, so if the handle and the
                // cancellation are both signalled, the handle wins and no exception is thrown.
                switch (WaitHandle.WaitAny(new[] { wh, ct.WaitHandle }))
                {
                    case 0:
                        break;

                    case 1:
                        throw new OperationCanceledException(ct);

                    default:
                        break;
                }
            }
        }
    }
}
