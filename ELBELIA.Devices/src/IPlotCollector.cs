/*
 * Declares a device that runs plots made of cycles for one or more observers and takes
 * attachments. It tracks collection mode, enablement, halts and the current observer. It has
 * events for the start and completion of cycles and plots, for countdown previews and for halt
 * changes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ELBELIA.Devices
{
    public interface IPlotCollector : IDevice
    {
        bool IsCollectionHalted { get; }

        string CollectionHaltedMessage { get; }

        /// <summary>
        /// Attachments are exposed read-only; changes go through AttachAttachment and
        /// DetachAttachment.
        /// </summary>
        ReadOnlyCollection<IPlotCollectorAttachment> AttachedDevices { get; }
        bool CollectionEnabled { get; }
        CollectionMode CollectionMode { get; set; }
        int CurrentObserver { get; }
        bool IsCycling { get; }
        bool IsPlotInProgress { get; }
        bool SupportsCountdown { get; }
        bool IsManualCycleAllowed { get; }
        int TotalObservers { get; }
        bool ForceDisableCycleQueuing { get; }

        event EventHandler<CollectionEnabledChangedArgs> CollectionEnabledChanged;
        event EventHandler CollectionModeChanged;
        event EventHandler CurrentObserverChanged;
        event EventHandler<CollectionEventArgs> CycleCompleted;
        event EventHandler<CollectionEventArgs> CycleStarted;
        event EventHandler<CollectionEventArgs> PlotCompleted;
        event EventHandler<CollectionEventArgs> PlotStarted;
        event EventHandler CycleRequested;
        /// <summary>
        /// Preview handlers receive CancelEventArgs and can set Cancel on them.
        /// </summary>
        event EventHandler<CancelEventArgs> PreviewCountdownTimerExpired;
        event EventHandler<CancelEventArgs> PreviewCountdownTimerStarted;
        event EventHandler CollectionHaltedChanged;

        void AttachAttachment(IPlotCollectorAttachment device);
        /// <summary>
        /// Lets callers test a mode before assigning CollectionMode, which has a public setter.
        /// </summary>
        bool CanCollectInMode(CollectionMode collectionMode);
        void Cycle();
        void DetachAttachment(IPlotCollectorAttachment device);
        void NotifyCountdownTimerExpired();
        void NotifyCountdownTimerStarted();
        void SetupForCollect();
        void StartCollection();
        void StopCollection();
    }
}
