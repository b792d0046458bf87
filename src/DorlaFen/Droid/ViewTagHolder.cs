/*
 * Per-row state for a list item, meant to be stored as an Android view's tag: the row position, an
 * optional view-type string, a set of EventHandler slots and one animation flag. The class only
 * stores these delegates and never invokes them, so the code that binds the row decides when each
 * is subscribed or called. Keeping a handler on the tag means a recycled view's earlier delegate
 * can be looked up again before a new one is attached.
 */
using System;
using Java.Lang;

namespace DorlaFen.Droid
{
    /// <summary>
    /// Deriving from Java.Lang.Object gives the holder a Java peer, which Android APIs such as
    /// View.Tag require.
    /// </summary>
    class ViewTagHolder : Java.Lang.Object
    {
        /// <summary>
        /// Backing fields for the public handler properties below; each stays null until a caller
        /// assigns it.
        /// </summary>
        EventHandler _downloadTaskFileEventHandler;
        EventHandler _completedTaskFileEventHandler;
        EventHandler _getInformationEventHandler;
        EventHandler _getChatEventHandler;
        EventHandler _swapDateFormatEventHandler;

        EventHandler _audioTaskFileEventHandler;
        EventHandler _videoTaskFileEventHandler;

        EventHandler _resetTask;
        EventHandler _getMyTaskHambugerMenuEventHandler;

        EventHandler _downloadPriorityEventHandler;
        EventHandler _waitingTaskCreated;
        EventHandler _iconWaitingTaskCreated;

        EventHandler _taskCategory;
        EventHandler _iconTaskCategory;
        EventHandler _iconAddTaskCategory;

        /// <summary>
        /// Defaults to false; read and written through animatingReminderMenu.
        /// </summary>
        bool _animatingReminderMenu;

        /// <summary>
        /// Public field, null unless the two-argument constructor was used.
        /// </summary>
        public string viewType;

        /// <summary>
        /// Settable so a recycled view's holder can be pointed at the new row it now shows.
        /// </summary>
        public int listItemPosition { get; set; }

        public EventHandler downloadTaskFileEventHandler
        { set { _downloadTaskFileEventHandler = value; } get { return _downloadTaskFileEventHandler; } }
        public EventHandler completedTaskFileEventHandler
        { set { _completedTaskFileEventHandler = value; } get { return _completedTaskFileEventHandler; } }
        public EventHandler getInformationEventHandler
        { set { _getInformationEventHandler = value; } get { return _getInformationEventHandler; } }
        public EventHandler getChatEventHandler
        { set { _getChatEventHandler = value; } get { return _getChatEventHandler; } }
        public EventHandler swapDateFormatEventHandler
        { set { _swapDateFormatEventHandler = value; } get { return _swapDateFormatEventHandler; } }
        public EventHandler audioTaskFileEventHandler
        { set { _audioTaskFileEventHandler = value; } get { return _audioTaskFileEventHandler; } }
        public EventHandler videoTaskFileEventHandler
        { set { _videoTaskFileEventHandler = value; } get { return _videoTaskFileEventHandler; } }
        public EventHandler ResetTask
        { set { _resetTask = value; } get { return _resetTask; } }
        public EventHandler getMyTaskHambugerMenuEventHandler
        { set { _getMyTaskHambugerMenuEventHandler = value; } get { return _getMyTaskHambugerMenuEventHandler; } }

        public EventHandler downloadPriorityEventHandler
        { set { _downloadPriorityEventHandler = value; } get { return _downloadPriorityEventHandler; } }
        public EventHandler waitingTaskCreated
        { set { _waitingTaskCreated = value; } get { return _waitingTaskCreated; } }
        public EventHandler iconWaitingTaskCreated
        { set { _iconWaitingTaskCreated = value; } get { return _iconWaitingTaskCreated; } }

        public EventHandler taskCategory
        { set { _taskCategory = value; } get { return _taskCategory; } }
        public EventHandler iconTaskCategory
        { set { _iconTaskCategory = value; } get { return _iconTaskCategory; } }
        public EventHandler iconAddTaskCategory
        { set { _iconAddTaskCategory = value; } get { return _iconAddTaskCategory; } }

        public bool animatingReminderMenu
        { set { _animatingReminderMenu = value; } get { return _animatingReminderMenu; } }

        /// <summary>
        /// Leaves viewType null; use the other overload when the binder needs to tell row layouts
        /// apart.
        /// </summary>
        public ViewTagHolder(int listItemPosition)
        {
            this.listItemPosition = listItemPosition;
        }
        public ViewTagHolder(int listItemPosition, string viewType)
        {
            this.listItemPosition = listItemPosition;
            this.viewType = viewType;
        }
    }
}
