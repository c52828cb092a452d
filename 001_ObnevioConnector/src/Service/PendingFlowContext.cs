using System;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// What a finished flow hands to its follow-up flow: its tokens and workflow starting entries,
    /// kept after the finished flow's own context is disposed.
    /// </summary>
    public sealed class PendingFlowContext : IDisposable
    {
        private readonly FlowContext _state;

        public PendingFlowContext(FlowContext completedFlow)
        {
            _state = new FlowContext(completedFlow.GetFlowDefinition(), null);
            completedFlow.CopyStateTo(_state);
        }

        /// <summary>
        /// Puts the kept state into the new flow's context, over what it holds, and returns it.
        /// </summary>
        public FlowContext UpdateFlowContext(FlowContext newContext)
        {
            _state.CopyStateTo(newContext);
            return newContext;
        }

        public void Dispose()
        {
            _state.Dispose();
        }
    }
}
