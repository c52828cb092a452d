/*
 * Declares the enums and small contracts around flow execution: post-processing, push-data
 * filters, work status, work items run against a FlowContext, triggers and termination, user-input
 * requests and field and template assignment modes.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System;
using Obnevio.Connector.Utils;
using Obnevio.Connector.Models;

namespace Obnevio.Connector.Service
{
    internal enum PostProcess
    {
        None,
        Delete,
        Move
    }

    /// <summary>
    /// Filter Pattern of FlowEvents
    /// </summary>
    [Flags]
    public enum PushDataPattern
    {
        /// <summary>
        /// Every named flag is a separate bit, from 1 up to 1 &lt;&lt; 11 = 2048, so they can be
        /// combined with OR.
        /// </summary>
        None = 0,
        /// <summary>
        /// For example, Value | Toggle is 1 | 8 = 9. Any, 0x7fffffff, sets all 31 low bits and so
        /// contains every named flag.
        /// </summary>
        Value = 1,
        Selection = 1 << 1,
        SelectionItem = 1 << 2,
        Toggle = 1 << 3,
        Invoke = 1 << 4,
        Keyboard = 1 << 5,
        KeyboardInput = 1 << 6,
        KeyboardRawInput = 1 << 7,
        Javascript = 1 << 8,
        PushButton = 1 << 9,
        RightClick = 1 << 10,
        DoubleClick = 1 << 11,
        Any = 0x7fffffff
    }

    internal enum WorkStatus
    {
        None,
        Deffered,
        Ready,
        Executed
    }

    public interface IWork
    {
        string WorkName { get; }
        /// <summary>
        /// Execute reports its outcome as a bool, working on the FlowContext it is given.
        /// </summary>
        bool Execute(FlowContext context);
    }

    public interface IFlowTrigger
    {
        void Trigger(string id);
        void Terminate(ICollection<string> ids);
    }

    public interface ITerminateProvider
    {
        void TerminateAction();
    }

    public interface IRequireUserInputHandler
    {
        /// <summary>
        /// Both overloads return a Guid, the kind of id RemoveRequireUserInput takes.
        /// </summary>
        Guid OnRequireUserInput(RequireUserContinueFlowEventsArgs args);
        Guid OnRequireUserInput(RequireUserGrabControlEventsArgs args);
        void RemoveRequireUserInput(Guid id);
    }

    public interface IRequireUserGrabControlResultHandler
    {
        void Cancel();
        void Continue(IDictionary<string, LFCTokenValue> tokenValues);
    }

    internal enum StartingEntrySource
    {
        [LFCDescription("StartingEntrySource_PreviousAction")]
        PreviousAction,
        [LFCDescription("StartingEntrySource_None")]
        None
    }

    public enum ActionAfterSearch
    {
        AssignField,
        RunWorkflow
    }

    public enum AssignFieldValueMode
    {
        /// <summary>
        /// ReplaceExistingValues is 0, and the two aliases below share that value. Enum.Parse of
        /// any of the three names gives the same mode, while ToString of that value may print any
        /// of them, so compare values, not names.
        /// </summary>
        [LFCDescription("AssignFieldMode_Replace")]
        ReplaceExistingValues,
        [LFCDescription("AssignFieldMode_Append")]
        AppendToExistingValues,
        [LFCDescription("AssignFieldMode_Clear")]
        ClearAllValues,
        // The wizard's names of the default (an absent mode attribute).
        AssignIfNotNull = ReplaceExistingValues,
        useLFValue = ReplaceExistingValues,
    }

    internal enum AssignTemplateMode
    {
        /// <summary>
        /// Keep equals KeepOriginalTemplate (0) and NoTemplate equals UnassignOriginalTemplate (1),
        /// so the same caution about names applies; AssignNewTemplate, 2, has no alias.
        /// </summary>
        KeepOriginalTemplate,
        UnassignOriginalTemplate,
        AssignNewTemplate,
        // The wizard's names.
        Keep = KeepOriginalTemplate,
        NoTemplate = UnassignOriginalTemplate,
    }

    public enum GrabControlTokenType
    {
        ReadControl,
        Ocr
    }

    internal interface IStringFunction
    {
        string Call(string input);
    }
}
