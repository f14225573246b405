/*
 * Collapses any number of update requests into at most one pending run of an action on the owner
 * control's thread. The thread that builds the object counts as the owner thread. Before the
 * handle exists, requests from that thread run at once and requests from other threads wait for
 * HandleCreated. After that, the first request posts through BeginInvoke and later ones are
 * absorbed until the posted run clears the pending flag. Flush runs a pending update synchronously
 * and rethrows the first exception any update captured; Cancel stops further runs.
 */
using System.Runtime.ExceptionServices;

namespace TinyChat;

internal sealed class CoalescedUiUpdate
{
    private readonly Control _owner;
    private readonly int _ownerThreadId;
    private readonly Action _update;
    private int _cancelled;
    /// <summary>
    /// Holds 1 while a run is requested but not started; Interlocked exchanges on it decide which
    /// caller runs or posts the update.
    /// </summary>
    private int _pending;
    private ExceptionDispatchInfo _updateException;

    public CoalescedUiUpdate(Control owner, Action update)
    {
        _owner = owner;
        _ownerThreadId = Environment.CurrentManagedThreadId;
        _update = update;
        _owner.HandleCreated += Owner_HandleCreated;
    }

    public void Queue()
    {
        if (Volatile.Read(ref _cancelled) is not 0 || _owner.IsDisposed || _owner.Disposing)
        {
            return;
        }

        if (!_owner.IsHandleCreated)
        {
            if (Environment.CurrentManagedThreadId == _ownerThreadId)
            {
                // An inline run covers any earlier request from another thread, so the flag is
                // cleared first.
                Interlocked.Exchange(ref _pending, 0);
                _update();
            }
            else
            {
                Interlocked.Exchange(ref _pending, 1);
                // The handle may have been created since the check above, after HandleCreated
                // found nothing pending: then the update is posted.
                if (_owner.IsHandleCreated && Interlocked.Exchange(ref _pending, 0) is not 0)
                {
                    Queue();
                }
            }

            return;
        }

        // Only the caller that moves the flag from 0 to 1 posts; a second Queue before the run
        // finds 1 and returns.
        if (Interlocked.Exchange(ref _pending, 1) is not 0)
        {
            return;
        }

        try
        {
            _owner.BeginInvoke(new Action(ProcessPendingUpdate));
        }
        catch (InvalidOperationException) when (
            _owner.IsDisposed || _owner.Disposing || !_owner.IsHandleCreated)
        {
            // Clearing the flag lets a later Queue post again.
            Interlocked.Exchange(ref _pending, 0);
        }
    }

    public void Flush()
    {
        if (Volatile.Read(ref _cancelled) is not 0 || _owner.IsDisposed || _owner.Disposing)
        {
            Interlocked.Exchange(ref _pending, 0);
            return;
        }

        if (Environment.CurrentManagedThreadId != _ownerThreadId || _owner.InvokeRequired)
        {
            if (!_owner.IsHandleCreated)
            {
                Queue();
                return;
            }

            try
            {
                // Re-enters Flush on the owner thread; an exception rethrown there reaches this
                // caller through Invoke.
                _owner.Invoke(new Action(Flush));
            }
            catch (InvalidOperationException) when (
                _owner.IsDisposed || _owner.Disposing || !_owner.IsHandleCreated)
            {
                // Handle-creation raced with disposal/teardown; fall back to the
                // deferred path rather than surfacing the transient failure.
                Queue();
            }
            return;
        }

        if (Interlocked.Exchange(ref _pending, 0) is not 0)
        {
            CaptureUpdateException();
        }

        // Taking the stored exception clears it, so each captured failure is thrown once, with its
        // original stack trace.
        Interlocked.Exchange(ref _updateException, null)?.Throw();
    }

    public void Cancel()
    {
        if (Interlocked.Exchange(ref _cancelled, 1) is not 0)
        {
            return;
        }

        _owner.HandleCreated -= Owner_HandleCreated;
        Interlocked.Exchange(ref _pending, 0);
        Interlocked.Exchange(ref _updateException, null);
    }

    private void ProcessPendingUpdate()
    {
        if (Interlocked.Exchange(ref _pending, 0) is 0 || Volatile.Read(ref _cancelled) is not 0 ||
            _owner.IsDisposed || _owner.Disposing)
        {
            return;
        }

        CaptureUpdateException();
    }

    private void CaptureUpdateException()
    {
        try
        {
            _update();
        }
        catch (Exception e)
        {
            // Only the first exception is kept until a Flush takes it; later ones are dropped.
            Interlocked.CompareExchange(
                ref _updateException,
                ExceptionDispatchInfo.Capture(e),
                null);
        }
    }

    private void Owner_HandleCreated(object sender, EventArgs e)
    {
        if (Interlocked.Exchange(ref _pending, 0) is 0 || Volatile.Read(ref _cancelled) is not 0)
        {
            return;
        }

        _update();
    }
}
