using System;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.ScopeServer;

namespace BelveTor.Services
{
    /// <summary>
    /// Holds frames back while a command runs, so that the frames shown afterwards are the ones
    /// the command's result applies to.
    /// </summary>
    public interface IFrameLocker
    {
        void LockFrames();

        void UnlockFrames();
    }

    /// <summary>
    /// Receives the live captured inspections. Only the newest one is kept for the screen; while
    /// frames are locked, new ones are kept but announced only when the lock is released.
    /// </summary>
    public class LiveInspectionCaptureService : CaptureServiceBase, IFrameLocker
    {
        private readonly object _Lock = new object();
        private CapturedInspection _PendingInspection;
        private int _FrameLocks;
        private bool _AnnounceOnUnlock;

        public event EventHandler NewCapturedInspectionReceived;
        public event EventHandler CapturedInspectionFrozenForPreview;
        public event EventHandler CapturedInspectionFrozenForTeach;

        public LiveInspectionCaptureService()
            : base("Live Inspection Capture", Scope.LiveInspectionCaptureChannel, () => ServicePortAssignments.LiveInspectionCaptureChannel)
        {
        }

        /// <summary>
        /// The change set index of the inspection definition the session shows.
        /// </summary>
        public uint LastChangeSetIndex { get; set; }

        /// <summary>
        /// Takes the newest captured inspection not yet handed out (null if none), telling through
        /// inputsChanged whether it was made under another change set than the processed one.
        /// </summary>
        public CapturedInspection GetNextPendingInspectionBuffer(CapturedInspection processedCapturedInspection, ref bool inputsChanged)
        {
            CapturedInspection inspection;
            lock (_Lock)
            {
                inspection = _PendingInspection;
                _PendingInspection = null;
            }
            if (inspection != null)
            {
                uint processedIndex = processedCapturedInspection == null ? LastChangeSetIndex : processedCapturedInspection.ChangeSetIndex;
                inputsChanged = inspection.ChangeSetIndex != processedIndex;
            }
            return inspection;
        }

        public void LockFrames()
        {
            lock (_Lock)
            {
                _FrameLocks++;
            }
        }

        public void UnlockFrames()
        {
            bool announce;
            lock (_Lock)
            {
                _FrameLocks--;
                announce = _FrameLocks == 0 && _AnnounceOnUnlock;
                if (announce)
                {
                    _AnnounceOnUnlock = false;
                }
            }
            if (announce)
            {
                Fire(NewCapturedInspectionReceived, this);
            }
        }

        protected override void OnInspectionCaptured(CapturedInspection inspection)
        {
            bool announce;
            lock (_Lock)
            {
                _PendingInspection = inspection;
                announce = _FrameLocks == 0;
                _AnnounceOnUnlock = !announce;
            }
            if (announce)
            {
                Fire(NewCapturedInspectionReceived, this);
            }
        }
    }
}
